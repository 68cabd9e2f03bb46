/*
 * Lets the player pick a hero with the number keys before connecting: each key moves the selector
 * image and stores a character index on the network manager, which sends it when the client
 * connects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ChooseHero : MonoBehaviour
{
	public RectTransform selectorImage;

	void Update() {
        // Keys map to indices out of order: 1 gives 1, 2 gives 0, 3 gives 2.
        if (Input.GetKeyDown("2")) {
            Debug.LogError("CHOOSING TANK");
			selectorImage.localPosition = new Vector3(0, selectorImage.localPosition.y, selectorImage.localPosition.z);
			PickHero(0);
		}
		if (Input.GetKeyDown("3")) {
            Debug.LogError("CHOOSING ICE SWORDSMAN");
			selectorImage.localPosition = new Vector3(275, selectorImage.localPosition.y, selectorImage.localPosition.z);
			PickHero(2);
        }
        if (Input.GetKeyDown("1")) {
            Debug.LogError("CHOOSING ENERGY WEAVER");
			selectorImage.localPosition = new Vector3(-275, selectorImage.localPosition.y, selectorImage.localPosition.z);
			PickHero(1);
        }
	}

	public void PickHero(int hero) {
		NetworkManager.singleton.GetComponent<ChooseHeroNetworkManager>().chosenCharacter = hero;
	}
}
