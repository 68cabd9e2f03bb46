/*
 * Handles a player's basic ranged attack. On the owning client, holding the configured mouse
 * button while firing is allowed does three things: it flips and animates the sprite, creates a
 * local projectile at once, and sends a command so the server builds its own copy. The server
 * checks the direction and its own cooldown, animates remote clients through an RPC, and
 * network-spawns its projectile. Both copies go through CreateProjectile, which places the
 * projectile ahead of the player and gives it the attack speed plus half of the player's movement.
 * Coroutines reopen firing after attackDelay and movement after moveDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 0)] //reliable
public class EnergyWeaverBasicAttackController : NetworkBehaviour
{
    /// <summary>
    /// Written through the CanUse and CanMove properties; canUse gates firing in CheckForInput.
    /// </summary>
    private bool canUse, canMove;

    /// <summary>
    /// When true, the projectile's rotation makes its local x axis point along the aim direction.
    /// </summary>
    public bool rotateProjToFaceTarget = true;

    [SerializeField] private int attackDamage;
    /// <summary>
    /// yCreateOffset raises both the aim origin and the spawn point; awayFromPlayerCreateOffset is
    /// how far along the aim direction the projectile appears.
    /// </summary>
    public float yCreateOffset = 0.5f, awayFromPlayerCreateOffset = 0.75f;
    /// <summary>
    /// attackDelay is both the client's firing lock and the server's command cooldown;
    /// attackLiveTime is seconds until each projectile copy is destroyed.
    /// </summary>
    [SerializeField] private float attackProjSpeed = 3, attackLiveTime = 1, attackDelay = 0.55f, moveDelay = 0.2f;
    /// <summary>
    /// When true, half of the player's current movement velocity is added to the projectile
    /// velocity.
    /// </summary>
    [SerializeField] private bool modifyProjVelocityBasedOnMoveSpeed = true;
    [SerializeField] private int mouseInput = 0; //0 is left click, 1 is right click

    public GameObject basicAttackPrefab;

    private PlayerMovementController ourPlayerController;

    private SpriteRenderer ourSpriteRenderer;

    //Server side time from which the next attack command is accepted
    private float nextServerAttackTime;

    bool CanUse
    {
        get
        {
            return canUse;
        }

        set
        {
            canUse = value;
        }
    }

    bool CanMove
    {
        get
        {
            return canMove;
        }

        set
        {
            canMove = value;
            // Also switches the movement controller's input, so the player cannot walk while the
            // lock is active.
            ourPlayerController.enableInput = value;
        }
    }

    void Start()
    {
        ourPlayerController = GetComponent<PlayerMovementController>();
        ourSpriteRenderer = GetComponent<SpriteRenderer>();
        // Only the local player starts able to fire and move; the server's copy and remote copies
        // keep both false.
        if(isLocalPlayer || isServer)
        {
            if(isLocalPlayer)
            {
                CanUse = true;
                CanMove = true;
            }
            else
            {
                
            }
        }
    }

    void Update()
    {
        // Input is read only on the owning client.
        if(!isLocalPlayer)
        {
            return;
        }
        CheckForInput();
    }

    void CheckForInput()
    {
        if (Input.GetMouseButton(mouseInput))
        {
            if (canUse)
            {
                Vector2 normalizedDirToMouse = GameUtils.GetDirectionToMouse(transform, new Vector2(0,yCreateOffset));

                // The locks are taken before anything is created, so holding the button fires once
                // per attackDelay.
                SetCanUseAndStartResetCR(Network.time);

                AnimateAttackAndSetFace(1, normalizedDirToMouse.x);
                // The local projectile appears without waiting for the server; the server's
                // spawned copy is the networked one, and isLocalSpawn tells them apart.
                CreateProjectileLocal(normalizedDirToMouse.x, normalizedDirToMouse.y);
                CmdCreateProjectileServer(normalizedDirToMouse.x, normalizedDirToMouse.y, Network.time);
            }
        }
    }

    void AnimateAttack(int animation)
    {
        if (animation == 1)
        {
            GetComponent<Animator>().SetTrigger("Attack1");
        }
    }

    void AnimateAttackAndSetFace(int animation, float xdir)
    {
        FlipSprite(xdir);
        AnimateAttack(animation);
    }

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
        CreateProjectile(xdir, ydir, true, 0);
    }

    [Command] //command goes to server
    void CmdCreateProjectileServer(float xdir, float ydir, double networkTime)
    {
        // If either check fails, the command is dropped and nothing is shown on the server or
        // other clients, though the sender already shows its local projectile.
        if (!GameUtils.NormalizeServerDirection(ref xdir, ref ydir) || !GameUtils.IsServerCooldownOver(ref nextServerAttackTime, attackDelay))
        {
            return;
        }
        // A host's own player was already animated in CheckForInput, so only other players are
        // animated here.
        if(!isLocalPlayer)
        {
            AnimateAttackAndSetFace(1, xdir);
        }
        // The RPC itself skips the owner and the host, which already animated.
        RpcAnimateOnClient(1, xdir);
        CreateProjectileNetSpawn(xdir, ydir, 0);
    }

    [Server]
    void CreateProjectileNetSpawn(float xdir, float ydir, float angleOffset)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void EnergyWeaverBasicAttackController::CreateProjectileNetSpawn(System.Single,System.Single,System.Single)' called on client");
            return;
        }
        CreateProjectile(xdir, ydir, false, angleOffset);
    }

    [ClientRpc]
    void RpcAnimateOnClient(int animation, float xdir)
    {
        if(!isLocalPlayer && !isServer)
        {
            AnimateAttackAndSetFace(animation, xdir);
        }
    }

    [ClientRpc]
    void RpcSetMoveState(bool moveState)
    {
        if (isLocalPlayer && !isServer)
        {
            Debug.LogError("RESETTING CAN MOVE");
            CanMove = moveState;
            ourPlayerController.enableInput = moveState;
        }
    }

    [ClientRpc]
    void RpcSetUseState(bool useState)
    {
        if (isLocalPlayer && !isServer)
        {
            Debug.LogError("RESETTING CAN USE");
            CanUse = useState;
        }
    }

    /// <summary>
    /// Example: a direction of (1,0) with offsets 0.5 and 0.75 spawns the projectile at position +
    /// (0.75, 0.5, 0) with rotation 0. The same path is used for local and server copies.
    /// </summary>
    void CreateProjectile(float xdir, float ydir, bool isLocal, float angleOffset)
    {
        // Also runs on the server copy, where canUse is otherwise unused.
        CanUse = false;

        Quaternion projRotation = Quaternion.identity;
        if (rotateProjToFaceTarget)
        {
            Vector2 projDir = new Vector2(xdir, ydir);
            // angleOffset rotates only the rotation and velocity; the spawn offset below still
            // uses the unrotated direction.
            if(angleOffset != 0)
            {
                //inefficient but we need xdir,ydir somewhere else
                projDir = projDir.Rotate(angleOffset);
            }
            // For example, a direction of (0,1) gives 90 degrees.
            float angle = Mathf.Atan2(projDir.y, projDir.x) * Mathf.Rad2Deg; //atan2 takes in dy, dx and retrieves the angle in radians, converted to degrees
            projRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        //Offset to add to projectile position
        Vector3 localOffset = new Vector3(0, yCreateOffset, 0);
        //spawn projectile with some distance away from the player in current projectile direction (xdir)
        float directionMagnitude = 1;
        float dirOffsetX = directionMagnitude * xdir;
        float dirOffsetY = directionMagnitude * ydir;
        Vector3 currentDirOffset = new Vector3(awayFromPlayerCreateOffset * dirOffsetX, awayFromPlayerCreateOffset * dirOffsetY);

        GameObject attackGO = Instantiate(basicAttackPrefab, transform.position + localOffset + currentDirOffset, projRotation);

        BasicPlayerProjectile bpp = attackGO.GetComponent<BasicPlayerProjectile>();

        SetProjectileComponentValues(xdir, ydir, isLocal, angleOffset, bpp);

        // Only the server copy is network-spawned; the local copy exists only on the firing
        // client.
        if (!isLocal && isServer)
        {
            NetworkServer.Spawn(attackGO);
        }

        // Both copies are scheduled for destruction attackLiveTime seconds after creation.
        Destroy(attackGO, attackLiveTime);
    }

    private void SetProjectileComponentValues(float xdir, float ydir, bool isLocal, float angleOffset, BasicPlayerProjectile bpp)
    {
        SetProjectileDir(xdir, ydir, angleOffset, ref bpp);
        bpp.ownerNetId = netId;
        bpp.isLocalSpawn = isLocal;
    }

    private void SetProjectileDir(float xdir, float ydir, float angleOffset, ref BasicPlayerProjectile bpp)
    {
        float additionalX = 0;
        float additionalY = 0;
        if (modifyProjVelocityBasedOnMoveSpeed)
        {
            // Example: input (1,0), move speed 4, direction (1,0) and speed 3 give xDir = 3 + 2 =
            // 5.
            additionalX = ourPlayerController.CurrentInput.x * (ourPlayerController.CurrentMoveSpeed) * 0.5f;
            additionalY = ourPlayerController.CurrentInput.y * (ourPlayerController.CurrentMoveSpeed) * 0.5f;
        }
        if (angleOffset != 0)
        {
            Vector2 offset = new Vector2(xdir, ydir);
            offset = offset.Rotate(angleOffset);
            bpp.xDir = offset.x * attackProjSpeed + additionalX;
            bpp.yDir = offset.y * attackProjSpeed + additionalY;
        }
        else
        {
            bpp.xDir = (xdir * attackProjSpeed) + additionalX;
            bpp.yDir = (ydir * attackProjSpeed) + additionalY;
        }
    }

    /// <summary>
    /// Both locks close together, but the two coroutines release them separately: with defaults,
    /// movement returns after 0.2 s and firing after 0.55 s.
    /// </summary>
    private void SetCanUseAndStartResetCR(double timeDiff)
    {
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
