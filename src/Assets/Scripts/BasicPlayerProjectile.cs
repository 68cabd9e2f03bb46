/*
 * Drives a player-fired projectile in a networked game, where one shot can exist both as a copy
 * flagged isLocalSpawn and as a network-spawned copy. Start decides which copy stays visible and
 * collidable, can attach the shot to its owner, and then launches it using the synced xDir and
 * yDir. Each new contact with an enemy hitbox goes to a handler chosen by network role: the server
 * flashes and damages the target, while a pure client or a local copy only flashes it. All
 * handlers share hitTargets and hitCount, so each target counts once and the object switches off
 * shortly after maxHitTargets hits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BasicPlayerProjectile : NetworkBehaviour
{
    public bool flipYonLeft;

    /// <summary>
    /// Amount passed to EnemyHealth.TakeDamage, which is called only on the server path.
    /// </summary>
    internal int damage = 20;
    /// <summary>
    /// Number of distinct targets after which the projectile shuts itself off.
    /// </summary>
    [SerializeField] private int maxHitTargets = 1;
    private int hitCount = 0;

    /// <summary>
    /// Instance IDs of hitboxes already struck, so a second trigger from the same hitbox is
    /// ignored.
    /// </summary>
    private List<int> hitTargets;

    [SyncVar]
    public bool createAsChild;

    public Vector3 childCreateOffset;

    [SyncVar]
    internal float xDir;
    [SyncVar]
    internal float yDir;

    private Vector2 velocity;
    private Rigidbody2D ourRb;

    /// <summary>
    /// Network ID of the firing player. It is compared with the local player's ID to decide which
    /// copy is shown, used to find the parent object, and credited with the damage.
    /// </summary>
    [SyncVar]  
    internal NetworkInstanceId ownerNetId;
    /// <summary>
    /// This is not a SyncVar, so its value stays on the instance where it was set and is never sent
    /// over the network.
    /// </summary>
    public bool isLocalSpawn;

    /// <summary>
    /// Parents the shot to its owner at childCreateOffset in the owner's local space. Each role
    /// finds the owner through a different lookup, and that lookup must return an object or the
    /// transform access throws.
    /// </summary>
    private void SetTransformAsChildOfOwner()
    {
        // Local Client Setting Their Own Transform
        if (isLocalSpawn)
        {
            Debug.Log("SETTING PROJ PARENT ON LOCAL FOR: " + ownerNetId);
            var owner = LocalPlayerInfoManager.instance.localPlayerGameObj;
            transform.SetParent(owner.transform);
            transform.localPosition = childCreateOffset;
        }

        // Client (on a remote client or local client should be ok) Setting Transform With Appropriate ID Lookup
        else if (isClient && !isServer)
        {
            Debug.Log("SETTING PROJ PARENT ON CLIENT FOR: " + ownerNetId);
            var owner = ClientScene.FindLocalObject(ownerNetId);
            this.transform.SetParent(owner.transform);
            transform.localPosition = childCreateOffset;
        }

        // Server Setting Transform With Appropriate ID Lookup
        else if (isServer)
        {
            Debug.Log("SETTING PROJ PARENT ON SERVER FOR: " + ownerNetId);
            var owner = NetworkServer.FindLocalObject(ownerNetId);
            this.transform.SetParent(owner.transform);
            transform.localPosition = childCreateOffset;
        }
    }

    private void Start()
    {
        hitTargets = new List<int>();

        // The second call can deactivate the object; Start still runs the parenting and velocity
        // steps afterwards.
        SetupLocalProjAndOtherPlayerServerProj();
        SetupServerProjForLocalPlayer();

        if (createAsChild)
        {
            SetTransformAsChildOfOwner();  
        }
        SetVelocity();
    }

    /// <summary>
    /// Handles network copies of the local player's own shot. On a pure client the copy is
    /// deactivated. On the server only the collider is turned on, so hits still deal damage there,
    /// and the SpriteRenderer is left as it is.
    /// </summary>
    private void SetupServerProjForLocalPlayer()
    {
        if (!isLocalSpawn && ownerNetId == LocalPlayerInfoManager.instance.localPlayerNetId && !isServer)
        {
            gameObject.SetActive(false);
        }
        else if (!isLocalSpawn && ownerNetId == LocalPlayerInfoManager.instance.localPlayerNetId && isServer)
        {
            GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Turns on the collider and sprite for the local copy and for any copy owned by another
    /// player. Copies of the local player's own shot are left to SetupServerProjForLocalPlayer.
    /// </summary>
    private void SetupLocalProjAndOtherPlayerServerProj()
    {
        if (isLocalSpawn)
        {
            EnableComponents();
        }
        else if (ownerNetId != LocalPlayerInfoManager.instance.localPlayerNetId)
        {
            EnableComponents();
        }
    }

    /// <summary>
    /// The final else branch runs only when this behaviour reports neither isServer nor isClient.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.tag == "EnemyHitBox")
        {
            if (!hitTargets.Contains(coll.gameObject.GetInstanceID()))
            {
                if (isServer)
                {
                    ProcessServerActions(coll);
                }
                else if (isClient)
                {
                    ProcessClientActions(coll);
                }
                else
                {
                    ProcessLocalProjActions(coll);
                }
            }
        }
    }

    [Server]
    private void ProcessServerActions(Collider2D coll)
    {
        // A server-side object with isLocalSpawn set still counts the hit but deals no damage.
        if (!isLocalSpawn)
        {
            if (hitCount < maxHitTargets)
            {
                GetFlasherAndDoDamageFlash(coll);
                GetEnemyHealthAndDoDamage(coll);
            }
        }
        ProcessHitTargetsAndDisabling(coll);
    }

    private void ProcessClientActions(Collider2D coll)
    {
        if (hitCount < maxHitTargets)
        {
            GetFlasherAndDoDamageFlash(coll);
        }

        ProcessHitTargetsAndDisabling(coll);
    }

    /// <summary>
    /// When the local player's controller reports isServer, nothing is flashed here. In that case
    /// the server's network copy of the same shot already flashes the target through
    /// ProcessServerActions.
    /// </summary>
    private void ProcessLocalProjActions(Collider2D coll)
    {
        if (hitCount < maxHitTargets)
        {
            if (LocalPlayerInfoManager.instance.playerMovementController.isServer)
            {

            }
            else
            {
                GetFlasherAndDoDamageFlash(coll);
            }
        }
        ProcessHitTargetsAndDisabling(coll);
    }

    /// <summary>
    /// Expects the hit collider's parent to carry a SpriteFlasher and uses it without a null check.
    /// </summary>
    private static void GetFlasherAndDoDamageFlash(Collider2D coll)
    {
        coll.transform.parent.GetComponent<SpriteFlasher>().DoColorFlashCR(Color.red);
    }

    /// <summary>
    /// Sets the Rigidbody2D velocity from the synced direction, fetching the body on first use.
    /// With flipYonLeft set, a negative x such as xDir -8 flips the sprite vertically.
    /// </summary>
    private void SetVelocity()
    {
        velocity = new Vector2(xDir, yDir);
        if (ourRb == null)
        {
            ourRb = GetComponent<Rigidbody2D>();
        }
        if(ourRb.velocity != velocity)
        {
            ourRb.velocity = velocity;
        }
        ourRb.velocity = velocity;

        if (flipYonLeft && velocity.x < 0)
        {
            GetComponent<SpriteRenderer>().flipY = true;
        }
    }

    private void EnableComponents()
    {
        GetComponent<Collider2D>().enabled = true;
        GetComponent<SpriteRenderer>().enabled = true;
    }

    /// <summary>
    /// Records the target and counts the hit even when the caller skipped the effects. With
    /// maxHitTargets 1, the first hit sets hitCount to 1 and starts a 0.05 s deactivation. Any
    /// other target touched during that delay is still recorded, but it fails the hitCount check in
    /// the handler and gets no flash or damage.
    /// </summary>
    private void ProcessHitTargetsAndDisabling(Collider2D coll)
    {
        hitTargets.Add(coll.gameObject.GetInstanceID());
        hitCount += 1;

        if (hitCount >= maxHitTargets)
        {
            StartCoroutine(DisableAfterTime(.05f));
        }
    }

    

    /// <summary>
    /// Hitboxes whose parent has no EnemyHealth are skipped without error.
    /// </summary>
    [Server]
    private void GetEnemyHealthAndDoDamage(Collider2D coll)
    {
        var enemyHealth = coll.transform.parent.GetComponent<EnemyHealth>();
        if (enemyHealth != null)
        {
            enemyHealth.TakeDamage(damage, 0, ownerNetId);
        }
    }

    
    /// <summary>
    /// Deactivates the object rather than destroying it, after the given delay in seconds.
    /// </summary>
    IEnumerator DisableAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }
}
