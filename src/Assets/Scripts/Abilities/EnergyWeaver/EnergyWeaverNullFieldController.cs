/*
 * Lets the local player cast a null field with a mouse button and has the server create it. On the
 * owning client, CheckForInput plays the cast animation, starts a local cooldown and sends the
 * mouse position to the server as a Command. The server checks its own cooldown, plays the
 * animation on the host and sends an RPC to the other clients. It then instantiates the prefab at
 * the player's position, spawns it on the network and destroys it after liveTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings (channel = 0)]
public class EnergyWeaverNullFieldController : NetworkBehaviour {
	[SerializeField]
	private int mouseInput = 1;
	private bool canUse;
	[SerializeField]
	private float liveTime;
	[SerializeField]
	private float abilityDelay;

	public GameObject basicAttackPrefab;

	//Server side time from which the next cast command is accepted
	private float nextServerUseTime;

	// Use this for initialization
	void Start () {
		// Only the local player can cast; copies that are neither local nor on the server are
		// disabled so their Update does not run.
		if(isLocalPlayer){
			canUse = true;
		}else if(!isServer){
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!isLocalPlayer){
			return;
		}
		CheckForInput ();
	}

	private void CheckForInput(){
		if(Input.GetMouseButton(mouseInput)){
			if(canUse){
				canUse = false;

				Vector2 mousePos = GameUtils.GetPositionOfMouse ();
	
				AnimateCast ();
				SetCanUseAndStartResetCR ();

				CmdCreateProjectileServer (mousePos.x, mousePos.y);
			}
		}
	}

	[Command]
	private void CmdCreateProjectileServer(float xpos, float ypos){
		// Since this is a Command, the commands is done on server/host
		if(!GameUtils.IsServerCooldownOver(ref nextServerUseTime, abilityDelay)){
			return;
		}

		DoServerAnimation ();

		CreateProjectileNetSpawn (xpos, ypos);
	}
	[ClientRpc]
	private void RpcAnimateOnClient(){
		// The owner already animated in CheckForInput and the host in DoServerAnimation, so both
		// are skipped to avoid a second trigger.
		if (!isLocalPlayer && !isServer) {
			AnimateCast ();
		}
	}

	[Server]
	private void CreateProjectileNetSpawn(float xpos, float ypos){
		CreateProjectile (xpos, ypos);
	}
	private void AnimateCast(){
		GetComponent<Animator> ().SetTrigger ("Cast");
		// Clearing Attack1 keeps a pending attack trigger from playing right after the cast.
		GetComponent<Animator> ().ResetTrigger ("Attack1");
	}

	/// <summary>
	/// This should be done on Server/Host. 
	/// Sends animation to other clients.
	/// </summary>
	[Server]
	private void DoServerAnimation(){
		// On the host's own player the cast was already animated in CheckForInput.
		if(!isLocalPlayer){
			AnimateCast ();
		}
		
		RpcAnimateOnClient ();
	}

	private void CreateProjectile(float xpos, float ypos){
		GameObject bulletInstance = Instantiate (basicAttackPrefab, transform.position, Quaternion.identity);
		
		EnergyWeaverNullField bpp = bulletInstance.GetComponent<EnergyWeaverNullField> ();
		// These fields are set before NetworkServer.Spawn, while the instance is still only local.
		bpp.createAsChild = true;
		SetProjectileComponentValues (bpp);
		
		if (isServer) {
			NetworkServer.Spawn (bulletInstance);
		}

		Destroy (bulletInstance, liveTime);
	}

	private void SetProjectileComponentValues(EnergyWeaverNullField bpp){
		bpp.ownerNetId = netId;
	}

	private void SetCanUseAndStartResetCR(){
		canUse = false;
		StartCoroutine (ResetCanUse ());
	}
	
	/// <summary>
	/// This is only the client-side cooldown; the server still applies its own check in the
	/// Command.
	/// </summary>
	private IEnumerator ResetCanUse(){
		yield return new WaitForSeconds (abilityDelay);
		canUse = true;
	}
}
