using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Moves at the synced direction and deactivates after hitting maxHitTargets distinct player
/// hitboxes, or on touching any blocker.
/// </summary>
public class BasicEnemyProjectile: NetworkBehaviour
{
    [SyncVar]
    public float xDir;
    [SyncVar]
    public float yDir;
    private Vector2 velocity;
    private Rigidbody2D ourRb;

    [SerializeField]
    private int maxHitTargets = 1;
    /// <summary>
    /// Instance IDs of hitbox objects already hit, so the same collider is never counted twice by
    /// this projectile.
    /// </summary>
    private List<int> hitTargets;

    internal int damage = 10;

    [SyncVar]
    public NetworkInstanceId ownerNetId;
    private int hitCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        this.hitTargets = new List<int>();
        // Velocity is set once from xDir/yDir here, so changing the SyncVars after Start does not
        // change the flight path.
        this.SetVelocity();
    }
    
    // Handles all collisions for bullet
    void OnTriggerEnter2D(Collider2D coll)
    {
        // If we hit a player hitbox and the player was not hit before
        if(coll.tag == "PlayerHitBox" && this.hitTargets.Contains(coll.gameObject.GetInstanceID()) == false)
        {
            //If connection happens to be server we have to count it as host connection
            if(isServer)
            {
                // A host is also a server, so it takes this path and applies damage, rather than
                // the client-only flash path.
                this.ProcessServerActions(coll);
            }
            //Client LOCALLY checks hit detection
            else if(isClient)
            {
                this.ProcessClientActions(coll);
            }
        }

        if(coll.tag == "EnemyProjBlock")
        {
            GetFlasherAndDoDamageFlashBlocker(coll);
            // Blockers stop the projectile whatever hitCount is.
            gameObject.SetActive(false);
        }
    }

    [Server]
    private void ProcessServerActions(Collider2D coll)
    {
        if(!isServer)
            return;

        // Get the flasher on the collided player and force do a flash on player
        // Server will force do flash which will tell all clients to do this same flash
        this.GetFlasherAndDoDamageFlash(coll);	
        // Damage is only applied on the server; clients just flash and count the hit.
        this.GetPlayerHealthAndDoDamage(coll);

        this.ProcessHitTargetsAndDisabling(coll);
    }

    // On our local client here, we can tell that we hit the target already since we still use local prediction,
    // so we flash the hit player and count the hit locally; damage is only applied by the server's own collision detection
    private void ProcessClientActions(Collider2D coll)
    {
        this.GetFlasherAndDoDamageFlash(coll);          
        this.ProcessHitTargetsAndDisabling(coll);
    }

    private void ProcessHitTargetsAndDisabling(Collider2D coll)
    {
        this.hitTargets.Add(coll.gameObject.GetInstanceID());
        this.hitCount++;
        // With the default of 1 the first hit deactivates it; with 3 it can pass through three
        // different players.
        if(this.hitCount >= this.maxHitTargets)
        {
            gameObject.SetActive(false);
        }
    }

    // Set velocity of rigidbody to the predetermined velocity
    private void SetVelocity()
    {
        velocity = new Vector2(this.xDir, this.yDir);
        if(this.ourRb == null)
        {
            this.ourRb = GetComponent<Rigidbody2D>();
        }
        if(this.ourRb.velocity != velocity)
        {
            this.ourRb.velocity = velocity;
        }
        this.ourRb.velocity = velocity;
    }
    
    private void GetFlasherAndDoDamageFlash(Collider2D coll)
    {
        // Expects the hitbox collider to be a child of the object carrying SpriteFlasher; the
        // blocker variant reads it from the collider itself.
        coll.transform.parent.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.red);
    }

    private static void GetFlasherAndDoDamageFlashBlocker(Collider2D coll)
    {
        coll.transform.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.red);
    }

    // Server only: Apply damage to the hit player's health
    [Server]
    private void GetPlayerHealthAndDoDamage(Collider2D coll)
    {
        if(!isServer)
            return;

        // PlayerHealth is read from the hitbox's parent; if it is missing no damage is done.
        PlayerHealth enemyPlayerHealth = coll.transform.parent.GetComponent<PlayerHealth>();
        if(enemyPlayerHealth != null)
        {
            enemyPlayerHealth.TakeDamage(this.damage, this.ownerNetId);
        }
    }
}
