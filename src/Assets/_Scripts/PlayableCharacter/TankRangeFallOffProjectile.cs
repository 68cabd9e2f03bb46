/*
 * A networked projectile whose damage falls off with real time since Start, reaching zero after
 * one second. Start creates the hit list, records the start time and enables the collider and
 * sprite depending on isLocalSpawn and whether ownerNetId is the local player. It then sets the
 * Rigidbody2D velocity from the synced direction. When it enters an "EnemyHitBox" trigger, only
 * the server path applies damage, and only for copies that are not local spawns. Every path
 * records the target's instance ID and counts the hit, and the object is deactivated 0.05 s after
 * reaching maxHitTargets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class TankRangeFallOffProjectile : NetworkBehaviour {
    internal int damage = 30;
    List<int> hitTargets;
    [SerializeField]
    int maxHitTargets = 100;
    int hitCount = 0;
    Vector2 velocity;
    Rigidbody2D ourRb;
    public bool isLocalSpawn;
    [SyncVar]
    internal float xDir;
    [SyncVar]
    internal float yDir;
    [SyncVar]
    internal NetworkInstanceId ownerNetId;
    float startTime;

    void Start() {
        hitTargets = new List<int>();
        startTime = Time.realtimeSinceStartup;
        SetupLocalProjAndOtherPlayerServerProj();
        SetupServerProjForLocalPlayer();
        SetVelocity();
    }
    void SetupServerProjForLocalPlayer() {
        // A copy owned by this player that is not its local spawn is deactivated on a pure client.
        // On a host, that same copy gets only its collider enabled, and its sprite is left as it
        // is.
        if (!isLocalSpawn && ownerNetId == LocalPlayerInfoManager.instance.localPlayerNetId && !isServer) {
            gameObject.SetActive(false);
        } else if (!isLocalSpawn && ownerNetId == LocalPlayerInfoManager.instance.localPlayerNetId && isServer) {
            GetComponent<Collider2D>().enabled = true;
        } 
    }

    void SetupLocalProjAndOtherPlayerServerProj() {
        // The local spawn and copies owned by other players get both the collider and the sprite;
        // the remaining case is handled in SetupServerProjForLocalPlayer.
        if (isLocalSpawn) {
            EnableComponents();
        } else if (ownerNetId != LocalPlayerInfoManager.instance.localPlayerNetId) {
            EnableComponents();
        }
    }

    void OnTriggerEnter2D(Collider2D coll) {
        // The instance ID check makes each hitbox count once per projectile.
        if (coll.tag == "EnemyHitBox"
                    && !hitTargets.Contains(coll.gameObject.GetInstanceID())) {
            // A host is both server and client, so it takes this branch first; the last branch
            // runs only when neither flag is set.
            if (isServer) {
                ProcessServerActions(coll);
            }
            else if (isClient) {
                ProcessClientActions(coll);
            }
            else {
                ProcessLocalProjActions(coll);
            }
        }
    }

    [Server]
    void ProcessServerActions(Collider2D coll) {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void TankRangeFallOffProjectile::ProcessServerActions(UnityEngine.Collider2D)' called on client"); return; }

        // A local spawn on the server still records and counts the hit but deals no damage, so
        // each hit is damaged once, by the non-local copy.
        if (!isLocalSpawn) {
            if (hitCount < maxHitTargets) {
                GetFlasherAndDoDamageFlash(coll);
                GetEnemyHealthAndDoDamage(coll);
            }
        }

        ProcessHitTargetsAndDisabling(coll);
    }

    void ProcessClientActions(Collider2D coll) {
        
        if (hitCount < maxHitTargets) {
            GetFlasherAndDoDamageFlash(coll);
        }
        ProcessHitTargetsAndDisabling(coll);
    }
    void ProcessLocalProjActions(Collider2D coll) {
        if (hitCount < maxHitTargets) {
            // On a host the server copy already flashes the target, so the local copy skips it.
            if (!LocalPlayerInfoManager.instance.playerMovementController.isServer) {
                GetFlasherAndDoDamageFlash(coll);
            }

        }
        ProcessHitTargetsAndDisabling(coll);
    }

    /// <summary>
    /// Assumes the hitbox's parent carries a SpriteFlasher.
    /// </summary>
    static void GetFlasherAndDoDamageFlash(Collider2D coll) {
        coll.transform.parent.GetComponent<SpriteFlasher>().DoColorFlashCR(Color.red);
    }

    void SetVelocity() {
        // The speed equals the length of (xDir, yDir), since the direction is used unscaled.
        velocity = new Vector2(xDir, yDir);

        if (ourRb == null) {
            ourRb = GetComponent<Rigidbody2D>();
        }

        if (ourRb.velocity != velocity) {
            ourRb.velocity = velocity;
        }
        ourRb.velocity = velocity;
    }

    void EnableComponents() {
        GetComponent<Collider2D>().enabled = true;
        GetComponent<SpriteRenderer>().enabled = true;
    }

    void ProcessHitTargetsAndDisabling(Collider2D coll) {
        hitTargets.Add(coll.gameObject.GetInstanceID());
        // Once hitCount reaches maxHitTargets, later hits still pass the trigger filter but deal
        // no damage or flash.
        hitCount++;

        if (hitCount >= maxHitTargets) {
            StartCoroutine(DisableAfterTime(0.05f));
        }
    }

    [Server]
    void GetEnemyHealthAndDoDamage(Collider2D coll) {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void TankRangeFallOffProjectile::GetEnemyHealthAndDoDamage(UnityEngine.Collider2D)' called on client"); return; }

        
        float dt = Time.realtimeSinceStartup - startTime;

        // Example: a hit 0.25 s after Start gives a multiplier of 0.75, so 30 × 0.75 = 22.5, which
        // the int cast truncates to 22. After 1 s or more the damage is 0.
        float mult = Mathf.Max(0, 1 - dt);
        EnemyHealth enemyHealth = coll.transform.parent.GetComponent<EnemyHealth>();

        if (enemyHealth != null) {
            enemyHealth.TakeDamage((int)(damage * mult), 0, ownerNetId);
        }
    }


    IEnumerator DisableAfterTime(float time) {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }
}
