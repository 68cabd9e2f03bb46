/*
 * Drives a ranged attack for the local player. While the chosen mouse button is held and the
 * attack is ready, it locks attacking and movement, plays the attack animation and creates a
 * projectile on this machine at once. It then sends a command so the server does the same. The
 * server drops non-finite directions and commands that arrive within its own cooldown, normalizes
 * the direction, animates, relays the animation to remote clients by RPC and spawns a networked
 * projectile. Two coroutines restore attacking after attackDelay and movement after moveDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
[NetworkSettings(channel = 0)]
public class TankBasicAttackController : NetworkBehaviour
{
    private bool canUse;
    public bool CanMove
    {
        get
        {
            return canMove;
        }
        // Setting false turns off the movement controller's enableInput only if it was on, and
        // records that this component did it. Setting true turns input back on only when that
        // record is set. Example: enableInput on, set false, flag set and input off; later set
        // true, flag cleared and input on. If enableInput was already off, the flag stays clear
        // and setting true leaves input off.
        set
        {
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
    private bool canMove;

    [SerializeField]
    private int attackDamage;




    /// <summary>
    /// Local readiness gate: false from a shot until ResetCanUse finishes.
    /// </summary>
    private bool CanUse
    {
        get { return canUse; }
        set { canUse = value; }
    }






    public GameObject basicAttackPrefab;
    public bool rotateProjToFaceTarget = true;
    /// <summary>
    /// Raises the spawn point above the transform; awayFromPlayerCreateOffset then pushes it along
    /// the aim direction.
    /// </summary>
    public float yCreateOffset = .7f;
    public float awayFromPlayerCreateOffset = 1f;
    [SerializeField]
    private float attackProjSpeed = 2f;
    [SerializeField]
    private float attackLiveTime = 1f;
    [SerializeField]
    private float attackDelay = .9f;
    [SerializeField]
    float moveDelay = .4f;

    [SerializeField]
    private bool modifyProjVelocityBasedOnMoveSpeed = false;
    [SerializeField]
    private int mouseInput = 0;


    //Private networked refs
    private PlayerMovementController ourPlayerController;
    private SpriteRenderer ourSpriteRenderer;

    //Server side time from which the next attack command is accepted
    private float nextServerAttackTime;

    //One issue with this, if server disables and player disables at the same time, player will just be controllable
    // because enableInput will turn off then turn on
    private bool sourceOfMovementDisable;

    void Start()
    {
        ourPlayerController = GetComponent<PlayerMovementController>();
        ourSpriteRenderer = GetComponent<SpriteRenderer>();
        // Only the owning client starts ready; on other instances CanUse and CanMove stay false.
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
        // Only the owner reads input; server and remote copies act through the command and the
        // RPC.
        if (!isLocalPlayer) { return; }

        CheckForInput();
    }

    void CheckForInput()
    {
        if (Input.GetMouseButton(mouseInput))
        {
            // Holding the button fires repeatedly, limited by CanUse: with attackDelay .9, about
            // one shot every .9 seconds.
            if (CanUse)
            {
                Vector2 directionToMouse = GameUtils.GetDirectionToMouse(transform);

                //Start reset, animate and make projectile
                SetCanUseAndStartResetCR(Network.time);
                // Animating and creating locally before the command means the shooter sees no
                // network delay; the server's copy is made separately with isLocal false.
                AnimateAttackAndSetFace(2, directionToMouse.x);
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
            GetComponent<Animator>().SetTrigger("Attack2");
        }
        else if (animation == 2)
        {
            GetComponent<Animator>().SetTrigger("Attack2");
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
        // An xdir of exactly 0 keeps the current facing.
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
        // Rejects NaN or infinite client values before they reach normalization, rotation and
        // spawning.
        if (float.IsNaN(xdir) || float.IsNaN(ydir) || float.IsInfinity(xdir) || float.IsInfinity(ydir))
        {
            return;
        }
        // The server keeps its own cooldown, separate from the client's CanUse.
        if (!GameUtils.IsServerCooldownOver(ref nextServerAttackTime, attackDelay))
        {
            return;
        }

        // Normalizing makes speed depend only on attackProjSpeed: (3, 4) becomes (0.6, 0.8). Unity
        // returns a zero vector for a near-zero input.
        Vector2 direction = new Vector2(xdir, ydir).normalized;
        xdir = direction.x;
        ydir = direction.y;

        //Animation
        if (!isLocalPlayer)
        {
            // A host player already animated in CheckForInput, so only server copies of other
            // players animate here.
            AnimateAttackAndSetFace(2, xdir);
        }
        //Remote Animation
        RpcAnimateOnClient(2, xdir);

        CreateProjectileNetSpawn(xdir, ydir, 0f);
    }

    [ClientRpc]
    void RpcAnimateOnClient(int animation, float xdir)
    {
        // The RPC reaches every client, including the owner and a host, which have already
        // animated.
        if (!isLocalPlayer && !isServer)
        {
            AnimateAttackAndSetFace(animation, xdir);
        }
    }
    void CreateProjectile(float xdir, float ydir, bool isLocal, float angleOffset)
    {
        CanUse = false;

        Quaternion projRot = basicAttackPrefab.transform.rotation;
        if (rotateProjToFaceTarget)
        {
            Vector2 attackVec = new Vector2(xdir, ydir);
            if (angleOffset != 0f)
            {
                attackVec = Vector2Extension.Rotate(attackVec, angleOffset);
            }
            // Aim angle in degrees about the z axis: direction (0, 1) gives 90.
            float angle = Mathf.Atan2(attackVec.y, attackVec.x) * Mathf.Rad2Deg;
            projRot = Quaternion.AngleAxis(angle, Vector3.forward);
        }



        //Change positioning above player
        Vector3 yOffset = new Vector3(0, yCreateOffset, 0);
        //Have to do this because if y = 1 xdir = 1, then it will be diagonal instead of up and to the right.
        //Basically moves it in a circle around the player, since vec2(1, 0) and vec2(.7, .7) are of the same magnitude
        float xdiradj = 1 * xdir;
        float ydiradj = 1 * ydir;
        // Example: direction (0.6, 0.8) with offset 1 puts the projectile 0.6 right and 0.8 +
        // yCreateOffset up from the player.
        Vector3 xyCalc = new Vector3(awayFromPlayerCreateOffset * xdiradj, awayFromPlayerCreateOffset * ydiradj);

        // Create the Bullet from the Bullet Prefab
        var bullet = Instantiate(
            basicAttackPrefab,
            transform.position + yOffset + xyCalc,
            projRot);

        TankRangeFallOffProjectile bulletComp = bullet.GetComponent<TankRangeFallOffProjectile>();

        SetProjectileComponentValues(xdir, ydir, isLocal, angleOffset, bulletComp);

        // Only the server's copy is spawned on the network; the owner's local copy exists on its
        // machine alone.
        if (!isLocal && isServer)
        {
            NetworkServer.Spawn(bullet);
        }

        // Both the local and the server copy are timed out after attackLiveTime.
        Destroy(bullet, attackLiveTime);
    }

    void SetProjectileComponentValues(float xdir, float ydir, bool isLocal, float angleOffset, TankRangeFallOffProjectile bpp)
    {
        SetProjectileDir(xdir, ydir, angleOffset, ref bpp);
        // Gives the projectile its owner's netId and whether it is the client-side copy.
        bpp.ownerNetId = this.netId;
        bpp.isLocalSpawn = isLocal;
    }

    void SetProjectileDir(float xdir, float ydir, float angleOffset, ref TankRangeFallOffProjectile bpp)
    {
        //Velocity of player added to thing
        float moveSpeedXdir = 0f;
        float moveSpeedYdir = 0f;
        if (modifyProjVelocityBasedOnMoveSpeed)
        {
            // Example: input (1, 0) with move speed 4 adds 2 to x.
            moveSpeedXdir = ourPlayerController.CurrentInput.x * ourPlayerController.CurrentMoveSpeed * .5f;
            moveSpeedYdir = ourPlayerController.CurrentInput.y * ourPlayerController.CurrentMoveSpeed * .5f;
        }

        if (angleOffset != 0f)
        {
            Vector2 projPosAdj = Vector2Extension.Rotate(new Vector2(xdir, ydir), angleOffset);
            bpp.xDir = (projPosAdj.x * attackProjSpeed) + moveSpeedXdir;
            bpp.yDir = (projPosAdj.y * attackProjSpeed) + moveSpeedYdir;
        }
        else
        {
            // Example: direction (1, 0), attackProjSpeed 2 and the 2 above give xDir 4.
            bpp.xDir = (xdir * attackProjSpeed) + moveSpeedXdir;
            bpp.yDir = (ydir * attackProjSpeed) + moveSpeedYdir;
        }
    }

    [Server]
    void CreateProjectileNetSpawn(float xdir, float ydir, float angleOffset)
    {
        CreateProjectile(xdir, ydir, false, angleOffset);
    }
 

    void SetCanUseAndStartResetCR(double timeDiff)
    {
        // Both flags drop at once and two coroutines restore each one independently. With the
        // defaults, movement returns at 0.4 s and attacking at 0.9 s.
        CanUse = false;
        CanMove = false;
        StartCoroutine(ResetCanUse(timeDiff));
        StartCoroutine(ResetCanMove(timeDiff));
    }

    IEnumerator ResetCanUse(double timeDiff)
    {
        // WaitForSeconds uses scaled game time.
        yield return new WaitForSeconds(attackDelay);
        CanUse = true;
    }
    IEnumerator ResetCanMove(double timeDiff)
    {
        yield return new WaitForSeconds(moveDelay);
        CanMove = true;
    }
}
