/*
 * Damages enemies inside a networked 2D trigger every half second and rewards its owner when enemy
 * projectiles enter. Trigger callbacks track enemies in two dictionaries keyed by game object
 * instance ID. Start creates these dictionaries, then launches either a server coroutine, which
 * deals damage credited to ownerNetId and flashes, or a client coroutine, which only flashes. An
 * entering "EnemyProj" collider gives the owner 5 shield on the server and flashes the owner cyan.
 * With createAsChild set, the field attaches to the owner found through the synced network ID and
 * is then placed at positionOffset relative to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class EnergyWeaverNullField : NetworkBehaviour {

	internal int damage = 15;
	public bool setDisplayOrder = false;
	[SyncVar]
	internal bool createAsChild = false;
	Dictionary<int, EnemyHealth> gameObjIdToHealth;
	Dictionary<int, Collider2D> gameObjIdToCollider;
	[SyncVar]
	internal NetworkInstanceId ownerNetId;
	/// <summary>
	/// Applied as localPosition after parenting, so it is measured in the owner's local space; it
	/// is not used when createAsChild is false.
	/// </summary>
	public Vector3 positionOffset;

	// Use this for initialization
	void Start () {
		if(setDisplayOrder){
			// For example, y = -0.35 gives -3.5, which rounds away from zero to -4, so the order
			// is 4; lower objects draw over higher ones.
			GetComponent<SpriteRenderer>().sortingOrder = (int)System.Math.Round(transform.position.y * 10, System.MidpointRounding.AwayFromZero)*(-1);
		}
		if(createAsChild){
			SetTransformAsChildOfOwner();
			// This has to come after SetTransformAsChildOfOwner, which snaps the world position
			// onto the owner; setting it afterwards leaves the field offset from the owner rather
			// than on it.
			transform.localPosition = positionOffset;
		}

		gameObjIdToHealth = new Dictionary<int, EnemyHealth>();
		gameObjIdToCollider = new Dictionary<int, Collider2D>();
		if(isServer){
			StartCoroutine(DoDamageTickServer(0.5f));
		}
		else{
			StartCoroutine(DoDamageTickClient(0.5f));
		}
	}
	
	private void SetTransformAsChildOfOwner(){
		if(isClient && !isServer){
			GameObject ownerGO = ClientScene.FindLocalObject(ownerNetId);
			this.transform.SetParent(ownerGO.transform);
			this.transform.position = ownerGO.transform.position;
		}
		else if(isServer){
			GameObject ownerGO = NetworkServer.FindLocalObject(ownerNetId);
			this.transform.SetParent(ownerGO.transform);
			this.transform.position = ownerGO.transform.position;
		}
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if(coll.tag == "Enemy")
		{
			if(!gameObjIdToHealth.ContainsKey(coll.gameObject.GetInstanceID())){
				EnemyHealth tempEnemy = coll.GetComponent<EnemyHealth>();
				gameObjIdToHealth.Add(coll.gameObject.GetInstanceID(), tempEnemy);
				gameObjIdToCollider.Add(coll.gameObject.GetInstanceID(), coll);
			}

		}
		// Projectiles are not tracked in the dictionaries, so each entry gives one shield bonus
		// and one flash. The projectile itself is left untouched here.
		if(coll.tag == "EnemyProj"){
			if(isServer){
				// Shield is added only on the server; clients show just the cyan flash on their
				// copy of the owner.
				NetworkServer.FindLocalObject(ownerNetId).GetComponent<PlayerHealth>().AddShield(5);
				NetworkServer.FindLocalObject(ownerNetId).GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan);
			}
			else if (isClient){
				ClientScene.FindLocalObject(ownerNetId).GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan);
			}
			else{
				// Reached only when the object is neither server nor client; the flash then goes
				// to the locally recorded player object instead of a network lookup.
				LocalPlayerInfoManager.instance.localPlayerGameObj.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan);
			}
		}
	}

	void OnTriggerExit2D(Collider2D coll)
	{
		if(coll.tag == "Enemy"){
			// The two maps are cleared together, because the ticks look up the collider by each
			// health key.
			if(gameObjIdToHealth.ContainsKey(coll.gameObject.GetInstanceID())){
				gameObjIdToHealth.Remove(coll.gameObject.GetInstanceID());
			}
			if(gameObjIdToCollider.ContainsKey(coll.gameObject.GetInstanceID())){
				gameObjIdToCollider.Remove(coll.gameObject.GetInstanceID());
			}
		}
	}

	[ServerAttribute]
	IEnumerator DoDamageTickServer(float waitTime){
		while(true){
			foreach(int gameObjId in gameObjIdToHealth.Keys){
				if(isServer){
					if(gameObjIdToHealth[gameObjId] != null && gameObjIdToHealth[gameObjId].isActiveAndEnabled)
						gameObjIdToHealth[gameObjId].TakeDamage(damage, 0, ownerNetId);
				}
				// This runs for each tracked enemy whether or not damage was applied above, since
				// only the collider's state is checked.
				GetFlasherAndDoDamageFlash(gameObjIdToCollider[gameObjId]);
			}
			yield return new WaitForSeconds (waitTime);
		}
	}
	
	IEnumerator DoDamageTickClient(float waitTime){
		while(true){
			foreach(int gameObjId in gameObjIdToHealth.Keys){
				if(gameObjIdToHealth[gameObjId] != null && gameObjIdToHealth[gameObjId].isActiveAndEnabled){
					GetFlasherAndDoDamageFlash(gameObjIdToCollider[gameObjId]);
				}
			}
			yield return new WaitForSeconds (waitTime);
		}
	}
	
	private static void GetFlasherAndDoDamageFlash(Collider2D coll){
		if(coll != null && coll.isActiveAndEnabled)
		{
			// Each enemy being flashed needs a SpriteFlasher on the same object as its collider.
			coll.transform.GetComponent<SpriteFlasher>().DoColorFlashCR(Color.red);
		}
	}
}
