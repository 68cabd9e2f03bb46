/*
 * Runs a second attack on another mouse button with the same flow as the basic attack. The owner
 * locks attacking and movement, animates, creates a local copy at once and sends a command. The
 * server checks its own cooldown, animates, relays the animation by RPC and spawns a networked
 * copy. Here the projectile appears at the player's position with the prefab's rotation and is
 * given only its owner and its local flag. Coroutines restore attacking after attackDelay and
 * movement after moveDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
[NetworkSettings(channel = 0)]
public class TankExplosionAttackController : NetworkBehaviour
{
    
    public GameObject basicAttackPrefab;
    private bool canMove;
    private bool canUse;
    
    [SerializeField]
    private float attackLiveTime = .5f;
    [SerializeField]
    private float attackDelay = .7f;
    [SerializeField]
    float moveDelay = .4f;

    [SerializeField]
    private int mouseInput = 1;


    //Private networked refs
    private PlayerMovementController ourPlayerController;
    private SpriteRenderer ourSpriteRenderer;

    //Server side time from which the next attack command is accepted
    private float nextServerAttackTime;

    //One issue with this, if server disables and player disables at the same time, player will just be controllable
    // because enableInput will turn off then turn on
    private bool sourceOfMovementDisable;


    private bool CanUse
    {
        get { return canUse; }
        set { canUse = value; }
    }
    public bool CanMove
    {
        get
        {
            return canMove;
        }
        set
        {
            // Works like the basic attack's CanMove: it only re-enables enableInput if this
            // component disabled it. Setting false while input is already off leaves input off
            // when later set true.
            canMove = value;

            if (ourPlayerController.enableInput == true && value == false)
            {
                sourceOfMovementDisable = true;
                ourPlayerController.enableInput = value;
            }

            if (sourceOfMovementDisable)
            {
                if (value)
                {
                    sourceOfMovementDisable = false;
                    ourPlayerController.enableInput = value;
                }
            }
        }
    }





    void Start()
    {
        ourPlayerController = GetComponent<PlayerMovementController>();
        ourSpriteRenderer = GetComponent<SpriteRenderer>();
        // Only the owning client starts ready; other instances keep both flags false.
        if (isLocalPlayer || isServer)
        {
            if (isLocalPlayer)
            {
                CanUse = true;
                CanMove = true;
            }
        }
    }


    void Update()
    {
        // Input is read only by the owning client.
        if (!isLocalPlayer) { return; }

        CheckForInput();
    }

    void CheckForInput()
    {
        if (Input.GetMouseButton(mouseInput))
        {
            // Reads the backing field, which holds the same value as CanUse.
            if (canUse)
            {
                Vector2 directionToMouse = GameUtils.GetDirectionToMouse(transform);

                //Start reset, animate and make projectile
                SetCanUseAndStartResetCR(Network.time);
                // Local animation and creation come first so the owner sees no delay; the command
                // then makes the server copy.
                AnimateAttackAndSetFace(1, directionToMouse.x);
                CreateProjectileLocal(directionToMouse.x, directionToMouse.y);

                //Other actions
                CmdCreateProjectileServer(directionToMouse.x, directionToMouse.y, Network.time); //and go project on server
            }
        }
    }


    void AnimateAttack(int animation)
    {
        if (animation == 1)
        {
            GetComponent<Animator>().SetTrigger("Attack1");
        }
        else if (animation == 2)
        {
            GetComponent<Animator>().SetTrigger("Attack1");
        }
    }

    void AnimateAttackAndSetFace(int animation, float xdir)
    {
        FlipSprite(xdir);
        AnimateAttack(animation);
    }
    //Server clients (the tank) will just immediately Flip and start animating since they're not reliant on networktransform data
    void FlipSprite(float xdir)
    {
        if (xdir < 0)
        {
            ourSpriteRenderer.flipX = true;
        }
        else if (xdir > 0)
        {
            ourSpriteRenderer.flipX = false;
        }
    }

    void CreateProjectileLocal(float xdir, float ydir)
    {
        CreateProjectile(xdir, ydir, true, 0f);
    }
    [Command]
    void CmdCreateProjectileServer(float xdir, float ydir, double networkTime)
    {
        // Commands within attackDelay of the last one the server accepted are dropped before
        // anything animates or spawns.
        if (!GameUtils.IsServerCooldownOver(ref nextServerAttackTime, attackDelay))
        {
            return;
        }

        //Animation
        if (!isLocalPlayer)
        {
            // A host player has already animated in CheckForInput.
            AnimateAttackAndSetFace(1, xdir);
        }
        //Remote Animation
        RpcAnimateOnClient(1, xdir);

        CreateProjectileNetSpawn(xdir, ydir, 0f);
    }

    [Server]
    void CreateProjectileNetSpawn(float xdir, float ydir, float angleOffset)
    {
        CreateProjectile(xdir, ydir, false, angleOffset);
    }

    [ClientRpc]
    void RpcAnimateOnClient(int animation, float xdir)
    {
        // Clients that animated already, the owner and a host, skip the relayed animation.
        if (!isLocalPlayer && !isServer)
        {
            AnimateAttackAndSetFace(animation, xdir);
        }
    }
    void CreateProjectile(float xdir, float ydir, bool isLocal, float angleOffset)
    {
        CanUse = false;

        // The explosion takes the prefab's rotation and the player's position; the direction
        // values don't change where it appears.
        Quaternion projRot = basicAttackPrefab.transform.rotation;

        // Create the Bullet from the Bullet Prefab
        var bullet = Instantiate(
            basicAttackPrefab,
            transform.position,
            projRot);

        TankExplosionProjectile bulletComp = bullet.GetComponent<TankExplosionProjectile>();

        SetProjectileComponentValues(isLocal, bulletComp);

        // Only the server copy is network-spawned; the owner's copy stays local.
        if (!isLocal && isServer)
        {
            NetworkServer.Spawn(bullet);
        }

        // Each copy is timed out after attackLiveTime, .5 s by default.
        Destroy(bullet, attackLiveTime);
    }

    void SetProjectileComponentValues(bool isLocal, TankExplosionProjectile bulletComp)
    {
        bulletComp.ownerNetId = this.netId;
        bulletComp.isLocalSpawn = isLocal;
    }

    void SetCanUseAndStartResetCR(double timeDiff)
    {
        // With the defaults, movement returns after 0.4 s and attacking after 0.7 s.
        CanUse = false;
        CanMove = false;
        StartCoroutine(ResetCanUse(timeDiff));
        StartCoroutine(ResetCanMove(timeDiff));
    }

    IEnumerator ResetCanUse(double timeDiff)
    {
        yield return new WaitForSeconds(attackDelay);
        CanUse = true;
    }
    IEnumerator ResetCanMove(double timeDiff)
    {
        yield return new WaitForSeconds(moveDelay);
        CanMove = true;
    }
}
