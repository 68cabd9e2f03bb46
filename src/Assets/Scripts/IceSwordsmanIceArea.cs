/*
 * Applies a repeating area effect: enemies whose trigger colliders overlap this object are tracked
 * by instance id, and every half second the server damages them and flashes them red while clients
 * only play the flash. If the player whose network id matches ownerNetId is inside, the server
 * adds shield to that player and both sides flash the player cyan. Start must run before any
 * trigger callback uses the two maps, and it picks the server or client tick loop from isServer.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class IceSwordsmanIceArea : NetworkBehaviour
{
    public bool setDisplayOrder = false;
    [SyncVar]
    internal bool createAsChild = false;
	
	internal int damage = 5;
    /// <summary>
    /// Both maps are filled and emptied together on the same keys, so the tick loops can look up
    /// the collider for any key of the health map.
    /// </summary>
    Dictionary<int, EnemyHealth> gameObjIdToHealth;
	Dictionary<int, Collider2D> gameObjIdToCollider;
	[SyncVar]
    internal NetworkInstanceId ownerNetId;
    bool ownerInArea = false;
    GameObject ownerGameObject = null;

    private void Start()
    {
        if (setDisplayOrder) {
            // Lower objects draw in front: y = 1.25 gives 12.5, rounded away from zero to 13, then
            // negated to sortingOrder -13.
            GetComponent<SpriteRenderer>().sortingOrder = (int)System.Math.Round(transform.position.y * 10, System.MidpointRounding.AwayFromZero) * -1;
        }
        if (createAsChild) {
            SetTransformAsChildOfOwner();
        }
		
		gameObjIdToHealth = new Dictionary<int, EnemyHealth>();
		gameObjIdToCollider = new Dictionary<int, Collider2D>();
		
		if (isServer) {
			StartCoroutine(DoTickServer(0.5f));
		}
		else {
			StartCoroutine(DoTickClient(0.5f));
		}
    }

    /// <summary>
    /// Server and host resolve the owner through NetworkServer, a pure client through ClientScene;
    /// either way the area snaps to the owner's position and then moves with it.
    /// </summary>
    void SetTransformAsChildOfOwner() {
        if (isClient && !isServer) {
            Debug.Log("SETTING PROJ PARENT ON CLIENT");
            GameObject go = ClientScene.FindLocalObject(ownerNetId);
            transform.SetParent(go.transform);
            transform.position = go.transform.position;
        }
        else if (isServer) {
            Debug.Log("SETTING PROJ PARENT ON SERVER");
            GameObject go = NetworkServer.FindLocalObject(ownerNetId);
            transform.SetParent(go.transform);
            transform.position = go.transform.position;
        }
    }

    void OnTriggerEnter2D(Collider2D coll) {
		if (coll.tag == "Enemy") {
            EnemyHealth eh = coll.GetComponent<EnemyHealth>();
			gameObjIdToHealth.Add(coll.gameObject.GetInstanceID(), eh);
			gameObjIdToCollider.Add(coll.gameObject.GetInstanceID(), coll);
		}
        if (coll.tag == "Player") {
            if (coll.GetComponent<PlayerMovementController>().netId == ownerNetId)
            {
                ownerInArea = true;
                ownerGameObject = coll.gameObject;
            }
        }
    }

    void OnTriggerExit2D(Collider2D coll) {
		if (coll.tag == "Enemy") {
			if (gameObjIdToHealth.ContainsKey(coll.gameObject.GetInstanceID())) {
                gameObjIdToHealth.Remove(coll.gameObject.GetInstanceID());
			}
			if (gameObjIdToCollider.ContainsKey(coll.gameObject.GetInstanceID())) {
				gameObjIdToCollider.Remove(coll.gameObject.GetInstanceID());
			}
		}
        if (coll.tag == "Player" && coll.gameObject == ownerGameObject)
        {
            ownerInArea = false;
            ownerGameObject = null;
        }   
    }

    [Server]
    IEnumerator DoTickServer(float waitTime) {
        while (true) {
            foreach (int gameObjId in gameObjIdToHealth.Keys) {
				if (isServer) {
					if (gameObjIdToHealth[gameObjId] != null && gameObjIdToHealth[gameObjId].isActiveAndEnabled) {
						// At damage 5 every 0.5 seconds an enemy loses 10 health per second, so
						// one starting at 100 is destroyed after 20 ticks if nothing else hits it.
						gameObjIdToHealth[gameObjId].TakeDamage(damage, 0, ownerNetId);
					}
				}
				// The flash runs on the server even when the health component is gone; the helper
				// skips a destroyed or disabled collider.
				GetFlasherAndDoDamageFlash(gameObjIdToCollider[gameObjId]);				
            }
            if (ownerInArea && ownerGameObject != null) // If the owner is still within the area of effect
            {
                // Shield grows by 10 on every tick the owner stays inside, which is 20 per second.
                ownerGameObject.GetComponent<PlayerHealth>().AddShield(10);
				ownerGameObject.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan); // Stops the last flash message immediately
            }
            yield return new WaitForSeconds(waitTime);
        }
    }

	IEnumerator DoTickClient(float waitTime) {
        while (true) {
			foreach (int gameObjId in gameObjIdToHealth.Keys) {
				if (gameObjIdToHealth[gameObjId] != null && gameObjIdToHealth[gameObjId].isActiveAndEnabled) {
					GetFlasherAndDoDamageFlash(gameObjIdToCollider[gameObjId]);
				}
			}
            if (ownerInArea && ownerGameObject != null) // If the owner is still within the area of effect
            {
                ownerGameObject.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan); // Stops the last flash message immediately
            }
			yield return new WaitForSeconds(waitTime);
        }
    }
	
	static void GetFlasherAndDoDamageFlash(Collider2D coll) {
		// Do a damage hit color flash -> all clients see it as it doesn't directly affect the player from an expected mechanics standpoint (Unlike sword swings for instance)
		if (coll != null && coll.isActiveAndEnabled) {
			coll.transform.GetComponent<SpriteFlasher>().DoColorFlashCR(Color.red);
		}
	}
}
