/*
 * Lets the local player place an ice wall at the mouse position while a mouse button is held.
 * Casts are limited by a client timer and by a server cooldown check. Input on the local player
 * plays the cast and forwards x and y to the server as a command. The server validates the
 * position, animates, sends an RPC so other clients animate, then spawns the wall prefab carrying
 * this player's netId. The wall is destroyed liveTime seconds later. The server never replies to
 * the casting client directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 0)]
public class IceSwordsmanIceWallController : NetworkBehaviour
{
    /// <summary>
    /// Read only in CheckForInput. It stays false on every copy except the local player's.
    /// </summary>
    private bool canUse;

    [SerializeField]
    private float liveTime;
    [SerializeField]
    private float abilityDelay;

    /// <summary>
    /// Prefab spawned for each cast; it needs an IceSwordsmanIceWall component for
    /// SetProjectileComponentValues to work.
    /// </summary>
    public GameObject basicAttackPrefab;

    private float nextServerUseTime;

    private static int kCmdCmdCreateProjectileServer;
    private static int kRpcRpcAnimateOnClient;

    [SerializeField]
    private int mouseInput = 1;

    #region Unity Callbacks

    private void Start()
    {
        // Disables the behaviour on copies that are neither local nor server, so they never poll
        // input. They still play the cast when the RPC arrives.
        if (isLocalPlayer || isServer)
        {
            if (isLocalPlayer)
            {
                canUse = true;
            }
        }
        else if (!isServer)
        {
            enabled = false;
        }
    }
    private void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        CheckForInput();
    }

    #endregion

    #region ClientCode

    private void CheckForInput()
    {
        if (Input.GetMouseButton(mouseInput))
        {
            if (canUse)
            {
                // Locks further casts before the command goes out, so a held button cannot resend
                // it on the next frame.
                SetCanUseAndStartResetCR();

                var mousePosition = GameUtils.GetPositionOfMouse();

                // Animates immediately for responsiveness; the RPC handler skips this instance so
                // the cast is not played twice.
                AnimateCast();

                CallCmdCreateProjectileServer(mousePosition.x, mousePosition.y);
            }
        }
    }

    [Command]
    private void CmdCreateProjectileServer(float xpos, float ypos)
    {
        // Infinite or NaN coordinates from a client are dropped before any cooldown is used.
        if (float.IsNaN(xpos) || float.IsInfinity(xpos) || float.IsNaN(ypos) || float.IsInfinity(ypos))
        {
            return;
        }
        // If the check fails, the request ends silently with nothing animated or spawned.
        if (!GameUtils.IsServerCooldownOver(ref nextServerUseTime, abilityDelay))
        {
            return;
        }

        DoServerAnimation();
        CreateProjectileNetSpawn(xpos, ypos);
    }

    [ClientRpc]
    private void RpcAnimateOnClient()
    {
        if (!isLocalPlayer && !isServer)
        {
            AnimateCast();
        }
    }

    #endregion

    #region ServerCode

    [Server]
    private void CreateProjectileNetSpawn(float xpos, float ypos)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void IceSwordsmanIceWallController::CreateProjectileNetSpawn(System.Single,System.Single)' called on client");
            return;
        }
        CreateProjectile(xpos, ypos);
    }

    private void AnimateCast()
    {
        GetComponent<Animator>().SetTrigger("Cast");
        GetComponent<Animator>().ResetTrigger("Attack1");
        GetComponent<Animator>().ResetTrigger("Attack2");

    }

    [Server]
    private void DoServerAnimation()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void IceSwordsmanIceWallController::DoServerAnimation()' called on client");
            return;
        }
        // On a host, the host's own player already animated in CheckForInput, so only a remote
        // player's cast is animated here.
        if (!isLocalPlayer)
        {
            AnimateCast();
        }
        CallRpcAnimateOnClient();
    }

    private void CreateProjectile(float xpos, float ypos)
    {
        // z is 0 because only x and y are sent.
        var ability = Instantiate(basicAttackPrefab, new Vector3(xpos, ypos), Quaternion.identity);
        var bpp = ability.GetComponent<IceSwordsmanIceWall>();
        SetProjectileComponentValues(bpp);

        if (isServer)
        {
            NetworkServer.Spawn(ability);
        }

        // Spawned objects are removed liveTime seconds after creation. With liveTime 0 the wall
        // goes at the end of this frame.
        Destroy(ability, liveTime);
    }

    private void SetProjectileComponentValues(IceSwordsmanIceWall bpp)
    {
        bpp.ownerNetId = netId;
    }

    #endregion

    #region UtilityCode

    private void SetCanUseAndStartResetCR()
    {
        canUse = false;

        StartCoroutine(ResetCanUse());
    }

    #region Coroutine

    private IEnumerator ResetCanUse()
    {
        // Runs on the local client only. canUse returns to true abilityDelay seconds after the
        // cast began.
        yield return new WaitForSeconds(abilityDelay);

        canUse = true;
    }

    #endregion

    #endregion
    private void UNetVersion()
    {
    }

    /// <summary>
    /// Reads xpos then ypos from the message; this order must match CallCmdCreateProjectileServer.
    /// </summary>
    protected static void InvokeCmdCmdCreateProjectileServer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCreateProjectileServer called on client.");
            return;
        }
        ((IceSwordsmanIceWallController)obj).CmdCreateProjectileServer(reader.ReadSingle(), reader.ReadSingle());
    }

    public void CallCmdCreateProjectileServer(float xpos, float ypos)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCreateProjectileServer called on server.");
            return;
        }
        // On a host the handler runs in place, with no message built.
        if (isServer)
        {
            CmdCreateProjectileServer(xpos, ypos);
            return;
        }

        // Layout: two short header values, the packed command id, this object's netId, then the
        // two floats. It is sent on channel 0.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdCreateProjectileServer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(xpos);
        networkWriter.Write(ypos);
        SendCommandInternal(networkWriter, 0, "CmdCreateProjectileServer");
    }

    protected static void InvokeRpcRpcAnimateOnClient(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcAnimateOnClient called on server.");
            return;
        }
        ((IceSwordsmanIceWallController)obj).RpcAnimateOnClient();
    }

    public void CallRpcAnimateOnClient()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcAnimateOnClient called on client.");
            return;
        }

        // Same layout as the command but with no arguments; SendRPCInternal sends it from the
        // server to clients.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcAnimateOnClient);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcAnimateOnClient");
    }

    static IceSwordsmanIceWallController()
    {
        // Binds each message id to its static invoke method, and registers this behaviour with
        // NetworkCRC for channel 0.
        kCmdCmdCreateProjectileServer = 1079813920;
        NetworkBehaviour.RegisterCommandDelegate(typeof(IceSwordsmanIceWallController), kCmdCmdCreateProjectileServer, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCreateProjectileServer));
        kRpcRpcAnimateOnClient = -936200835;
        NetworkBehaviour.RegisterRpcDelegate(typeof(IceSwordsmanIceWallController), kRpcRpcAnimateOnClient, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAnimateOnClient));
        NetworkCRC.RegisterBehaviour("IceSwordsmanIceWallController", 0);
    }
    /// <summary>
    /// Returning false marks nothing as written; there are no synchronised fields.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
