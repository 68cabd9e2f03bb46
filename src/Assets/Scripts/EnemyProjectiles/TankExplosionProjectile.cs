/*
 * Handles a stationary explosion hit area fired by a player. Each new enemy hitbox it touches is
 * damaged on the server, which also grants the firing player shield, while clients and the local
 * copy show a red flash on the enemy and a cyan flash on the owner. Start uses isLocalSpawn and
 * ownerNetId to pick which copy is visible and collidable. hitTargets and hitCount are shared by
 * all paths, so each target is hit once and the object switches off after maxHitTargets hits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TankExplosionProjectile : NetworkBehaviour
{
    internal int damage = 30;
    /// <summary>
    /// The high limit lets one explosion catch many targets. Each new hitbox takes 30 damage and
    /// gives the owner 5 shield, so catching three enemies adds 15 shield.
    /// </summary>
    [SerializeField] private int maxHitTargets = 100;
    private int hitCount = 0;

    private List<int> hitTargets;

    [SyncVar]
    internal NetworkInstanceId ownerNetId;
    private int ownerGameObjId;
    public bool isLocalSpawn;

    private void Start()
    {
        hitTargets = new List<int>();

        SetupLocalProjAndOtherPlayerServerProj();
        SetupServerProjForLocalPlayer();
    }

    /// <summary>
    /// A non-local copy of the local player's own explosion is deactivated when there is no server;
    /// when there is a server, only its collider is enabled.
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
    /// Only untouched EnemyHitBox colliders get through. The role decides which of the three
    /// handlers runs.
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
        // Damage and shield are skipped for a copy with isLocalSpawn set and for hits beyond the
        // limit, but the hit is still recorded.
        if (!isLocalSpawn)
        {
            if (hitCount < maxHitTargets)
            {
                GetFlasherAndDoDamageFlash(coll);
                GetEnemyHealthAndDoDamage(coll);
                AddPlayerShieldAndDoShieldFlash();
            }
        }
        ProcessHitTargetsAndDisabling(coll);
    }

    /// <summary>
    /// Looks up the owner on the server, adds 5 shield and forces a cyan flash on it. The owner
    /// must still exist, or the lookup result throws.
    /// </summary>
    private void AddPlayerShieldAndDoShieldFlash()
    {
        var playerHealth = NetworkServer.FindLocalObject(ownerNetId).GetComponent<PlayerHealth>();
        playerHealth.AddShield(5);

        var serverPlayerObj = NetworkServer.FindLocalObject(ownerNetId);
        serverPlayerObj.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan);
    }

    private void ProcessClientActions(Collider2D coll)
    {
        if (hitCount < maxHitTargets)
        {
            GetFlasherAndDoDamageFlash(coll);
        }

        // This flash sits outside the limit check, so it plays for every new target the client
        // handles.
        DoClientPlayerShieldFlash();

        ProcessHitTargetsAndDisabling(coll);
    }

    private void DoClientPlayerShieldFlash()
    {
        var clientPlayerFlasher = ClientScene.FindLocalObject(ownerNetId).GetComponent<SpriteFlasher>();
        clientPlayerFlasher.ForceDoColorFlashCR(Color.cyan);
    }

    private void ProcessLocalProjActions(Collider2D coll)
    {
        if (hitCount < maxHitTargets)
        {
            // When this process also runs the server, the server copy handles the effects, so
            // nothing plays here.
            if (LocalPlayerInfoManager.instance.playerMovementController.isServer)
            {

            }
            else
            {
                GetFlasherAndDoDamageFlash(coll);
                DoLocalPlayerShieldFlash();

            }
        }
        ProcessHitTargetsAndDisabling(coll);
    }

    private static void DoLocalPlayerShieldFlash()
    {
        LocalPlayerInfoManager.instance.localPlayerGameObj.GetComponent<SpriteFlasher>().ForceDoColorFlashCR(Color.cyan);
    }

    private static void GetFlasherAndDoDamageFlash(Collider2D coll)
    {
        coll.transform.parent.GetComponent<SpriteFlasher>().DoColorFlashCR(Color.red);
    }

  
    private void EnableComponents()
    {
        GetComponent<Collider2D>().enabled = true;
        GetComponent<SpriteRenderer>().enabled = true;
    }

    /// <summary>
    /// With the limit at 100, the explosion stays active until its hundredth distinct target, then
    /// switches off 0.05 s later.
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
    /// Deactivates the explosion object after the delay instead of destroying it.
    /// </summary>
    IEnumerator DisableAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }
}
