/*
 * Spawns each player as the character they chose. The client stores its choice in chosenCharacter
 * and sends it inside the add-player request when it connects, and the server reads it back to
 * pick a prefab from characters. The selection canvas hides on connect and reappears when the
 * client stops.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ChooseHeroNetworkManager : NetworkManager {

	public class NetworkMessage : MessageBase {
	   	public int chosenClass;
        /// <summary>
        /// Serialize and Deserialize must keep the same order and format, a packed unsigned
        /// integer, or the server reads the wrong class.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint) chosenClass);
        }

        public override void Deserialize(NetworkReader reader)
        {
            chosenClass = (int) reader.ReadPackedUInt32();
        }
	}
	public GameObject[] characters;
	public GameObject characterSelectionCanvas;
	public int chosenCharacter = 0;
	
	public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) {
		NetworkMessage netMsg = extraMessageReader.ReadMessage<NetworkMessage>();
		int chosenClass = netMsg.chosenClass;
		// An out-of-range index logs and returns, so that connection gets no player object.
		if (characters == null || chosenClass < 0 || chosenClass >= characters.Length) {
			Debug.LogError("INVALID CHOSEN CLASS: " + chosenClass);
			return;
		}
		GameObject player;
		Transform startPos = GetStartPosition();

		if (startPos != null) {
			player = Instantiate(characters[chosenClass], startPos.position, startPos.rotation);
		}
		else {
			player = Instantiate(characters[chosenClass], Vector3.zero, Quaternion.identity);
		}
		NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
	}

	public override void OnClientConnect(NetworkConnection conn) {
		characterSelectionCanvas.SetActive(false);
		Debug.LogError("CLIENT CONNECT");
		NetworkMessage netMsg = new NetworkMessage();
		netMsg.chosenClass = chosenCharacter;

		// Player controller id 0 and the message become the extra reader handed to
		// OnServerAddPlayer.
		ClientScene.AddPlayer(conn, 0, netMsg);
	}

	public override void OnStopClient() {
        characterSelectionCanvas.SetActive(true);
        Debug.LogError("CLIENT DISCONNECT");
        base.OnStopClient();
	}

	    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        Debug.LogError("CLIENT SCENE CHANGED");
        // since were never going to change scenes we just disable this!
    }
}
