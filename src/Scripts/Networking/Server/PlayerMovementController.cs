using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// Network channel and send interval used by this behaviour
[NetworkSettings(channel = 1, sendInterval = 0.1f)]
public class PlayerMovementController : NetworkBehaviour
{
    [SerializeField]
    public GameObject[] respawnLocations;
    public GameObject waveSpawnLocation;

    [SerializeField]
    private float moveSpeedMultiplier = 1f;
    [SerializeField]
    private float massMultiplier = 1f;

    [SerializeField]
    private float baseMoveSpeed = 2f;
    [SerializeField]
    private float baseMass = 1f;
    private float currentMoveSpeed;
    public float CurrentMoveSpeed { get{ return currentMoveSpeed;} }

    public Vector2 CurrentInput{ get { return new Vector2(currentInput.xInput, currentInput.yInput); } }

    // Lerp rate used for smoothing
    private float lerpRate = 0.17f;

    // Input request struct that is passed to and recieved from player
    public struct InputRequest
    {
        public sbyte xInput;
        public sbyte yInput;
        public int inputNum;
    }
    private InputRequest currentInput = new InputRequest(){ xInput = 0, yInput = 0, inputNum = 0};    
    /// <summary>
    /// Inputs already sent but not yet reflected in serverState; they are replayed on top of it to
    /// form predictedState.
    /// </summary>
    private Queue<InputRequest> pendingInputQueue;
    public float moveAnimationStopDist = .01f;  // If players horizonatal/vertical move dir is lower than this, the stop animating in that dir.

    internal bool enableInput = true;

    // Keep track of player object components used
    private Rigidbody2D rb2D;
    private SpriteRenderer srenderer;
    private Animator ourAnimator;
    public Transform shadowTransform;
    private int collisionLayers = 0;

    // Structure that stores current 'state' of our player
    // This is synced among all clients
    public struct MoveState
    {
        public int moveNum;
        public float xPos;
        public float yPos;
        public float moveSpeed;

        // This is used for teleporting, forcing all clients to warp player to position
        // Used for things like re-spawning etc
        public bool warpPlayer;
    }
    /// <summary>
    /// A UNet hook stops the field from being assigned automatically;
    /// UpdateStateAndSpeedFromServerData does the assignment.
    /// </summary>
    [SyncVar(hook = "OnServerStateChanged")]
    private MoveState serverState;
    private MoveState predictedState;

    // Start is called before the first frame update
    void Start()
    {
        this.GeneralSetup();
        this.SetupForLocalPlayer();
    }

    private void SetupForLocalPlayer()
    {
        if(isLocalPlayer == true)
        {
            // Control how often input requests get sent
            StartCoroutine(ProcessLocalInput(0.1f));
        }
    }

    private void GeneralSetup()
    {
        this.respawnLocations = GameUtils.FindPlayerSpawns();
        this.waveSpawnLocation = GameUtils.FindWaveSpawn();

        srenderer = GetComponent<SpriteRenderer>();
        rb2D = GetComponent<Rigidbody2D>();
        ourAnimator = GetComponent<Animator>();
        collisionLayers = LayerMask.GetMask("Default");

        // Defaults give 2 * 1 = 2.
        currentMoveSpeed = this.baseMoveSpeed * this.moveSpeedMultiplier;
        this.rb2D.mass = this.baseMass * this.massMultiplier;

        // Both states start at the current position, so the first FixedUpdate does not move the
        // player.
        this.serverState = PlayerMovementUtils.GetBaseState(CurrentMoveSpeed, this.transform.position);
        predictedState = serverState;

        pendingInputQueue = new Queue<InputRequest>();
    }

    public override void OnStartLocalPlayer()
    {
        PlayerMovementUtils.SetStartPlayerInfoManagerData(this.transform.position, this.netId, this, this.gameObject);
    }
    
    void FixedUpdate()
    {
        SyncPos();
    }

    private void SyncPos()
    {
        MoveState stateToRender;

        if(isLocalPlayer == true)
        {
            stateToRender = predictedState;
        }
        else
        {
            stateToRender = serverState;
        }

        Vector3 newPos = new Vector3(stateToRender.xPos, stateToRender.yPos);
        DoSyncPos(stateToRender, newPos);
        this.srenderer.sortingOrder = PlayerMovementUtils.GetSortingOrder(this.transform.position.y);
        UpdateLocalPlayerInfoManagerData();
    }

    // Syncs up the moves with newPos, if they are too far apart warp instead of interpolating
    private void DoSyncPos(MoveState stateToRender, Vector3 newPos)
    {
        float posDiff = Vector3.Distance(newPos, this.transform.position);
        // Warps when more than 2 units away or when flagged; otherwise it closes 17% of the gap
        // each fixed step, e.g. 1 unit away moves 0.17 and leaves 0.83.
        if(posDiff > 2f || stateToRender.warpPlayer == true)
        {
            // Just warp the player to the position
            this.transform.position = newPos;
        }
        else
        {
            // Do smooth move
            if(newPos != this.transform.position)
            {
                this.transform.position = Vector3.Lerp(this.transform.position, newPos, lerpRate);
            }
        }
    }

    // Processes inputs that we get locally
    IEnumerator ProcessLocalInput(float waitTime)
    {
        Vector2 curInput = Vector2.zero;

        while(true)
        {
            curInput = Vector2.zero;
            if(this.enableInput)
            {
                curInput = GameUtils.GetInput();
            }
            // Casting to sbyte truncates toward zero, so a fractional axis such as 0.7 becomes 0.
            InputRequest newInput = new InputRequest(){xInput = (sbyte)curInput.x, yInput = (sbyte)curInput.y, inputNum = this.currentInput.inputNum + 1};
            // A blocked direction sends nothing and does not consume an input number; zero input
            // is still sent.
            if (curInput != Vector2.zero && !PlayerMovementUtils.CheckIfDirValid(curInput, this.shadowTransform.position, this.collisionLayers))
            {
                yield return new WaitForSeconds(waitTime);
                continue;
            }

            DoPredictionAndSendToServer(newInput);
            yield return new WaitForSeconds(waitTime);
        }
    }

    private void DoPredictionAndSendToServer(InputRequest request)
    {
        currentInput = request;
        DoPrediction();
        
        //Animate local and send animate rpc on all other clients while sending input to server
        PlayerMovementUtils.AnimateOnInput(request, this.ourAnimator, this.srenderer, this.shadowTransform);
        CmdSendInputToServer(currentInput);
    }

    // Calculate predicted state on client
    private void DoPrediction()
    {
        pendingInputQueue.Enqueue(currentInput);
        UpdatePredictedState();
    }
    
    private void UpdatePredictedState()
    {
        // Prediction is rebuilt from the latest server state each time, replaying every pending
        // input in order.
        predictedState = serverState;
        foreach(InputRequest input in pendingInputQueue)
        {
            predictedState = ApplyInputToState(predictedState, input);
        }
    }

    // Send a request to the server
    [Command]
    private void CmdSendInputToServer(InputRequest request)
    {
        // Each input axis is a direction of -1, 0 or 1
        request.xInput = (sbyte)Mathf.Clamp(request.xInput, -1, 1);
        request.yInput = (sbyte)Mathf.Clamp(request.yInput, -1, 1);
        PlayerMovementUtils.AnimateOnInput(request, this.ourAnimator, this.srenderer, this.shadowTransform);
        //Send animation rpc's to all other clients (aside from local one)
        RpcAnimateOnClient(request.xInput, request.yInput);
        //Do actual server position update
        serverState = ApplyInputToState(serverState, request);
    }
    
    [ClientRpc]
    private void RpcAnimateOnClient(float xInput, float yInput)
    {
        // The owning client has already animated locally in DoPredictionAndSendToServer, so it is
        // skipped here to avoid animating twice.
        if( !isLocalPlayer)
        {
            // An RPC can arrive before Start has cached the components.
            if(this.ourAnimator == null)
                this.ourAnimator = GetComponent<Animator>();
            if(this.srenderer == null)
                this.srenderer = GetComponent<SpriteRenderer>();
            PlayerMovementUtils.AnimateOnInput(xInput, yInput, this.ourAnimator, this.srenderer, this.shadowTransform);
        }
    }

    // When the server state changes, this function is called on all clients
    void OnServerStateChanged(MoveState newState)
    {
        // serverState must be updated before trimming, because trimming reads serverState.moveNum.
        UpdateStateAndSpeedFromServerData(newState);
        CleanUpPendingInputQueue();
    }

    private void CleanUpPendingInputQueue()
    {
        //Basically removes all received/processed inputs so that we won't do the same input twice
        //This has to be done after the server responds back since we can't be sure if our predicted particular input was incorrect since we
        //are also updating the state from our predictions, but the prediction is all we have before server gets back to us
        if(this.pendingInputQueue != null)
        {
            // Treats predicted minus server moveNum as the count of still-unconfirmed inputs and
            // drops older ones from the front. Example: predicted 10, server 7, queue of 5 drops 2
            // and keeps 3.
            while(pendingInputQueue.Count > 0 && pendingInputQueue.Count > predictedState.moveNum - serverState.moveNum)
            {
                pendingInputQueue.Dequeue();
            }
            this.UpdatePredictedState();
        }
    }

    // Update the stats for the player that change, ie. movement speed
    private void UpdateStateAndSpeedFromServerData(MoveState newState)
    {
        currentMoveSpeed = newState.moveSpeed;
        this.serverState = newState;
    }

    // Gets a new state from the inputRequest and particular previous state
    private MoveState ApplyInputToState(MoveState prev, InputRequest request)
    {
        Vector2 inputDir = new Vector2(request.xInput, request.yInput);
        // Validity is checked against the shadow's current position, not the position stored in
        // prev.
        if(PlayerMovementUtils.CheckIfDirValid(inputDir, this.shadowTransform.position, this.collisionLayers) == false)
        {
            return PlayerMovementUtils.ReturnOldStateAsNew(prev, request.inputNum, currentMoveSpeed);
        }
        else
        {
            currentInput = request;
            return PlayerMovementUtils.GetNewMoveState(prev, request, currentMoveSpeed);
        }
    }

    // This is a server function that 'resets' the state of the player
    // All players will warp to this position, used for things like respawning
    [Server]
    public void ResetPlayerStateAndMovement()
    {
        if(!isServer)
            return;
        // The reset state reads this.transform, so callers must move the transform first.
        MoveState state = PlayerMovementUtils.GetResetState(currentMoveSpeed, this.predictedState.moveNum + 1, this.transform);
        if(isLocalPlayer)
        {
            // On a host the local player's states are set directly and pending inputs are dropped,
            // so old inputs are not replayed past the warp.
            this.predictedState = state;
            this.serverState = state;

            //We stop doing prediction until we get back server warp response
            this.pendingInputQueue = new Queue<InputRequest>();
        }
        else
        {
            this.serverState = state;
        }
    }

    [Server]
    public void SetPlayerPositionToReSpawn()
    {
        if(!isServer)
            return;

        // Random.Range with ints excludes the max, so the index stays in range; an empty
        // respawnLocations array throws here.
        int ranIndex = Random.Range(0, this.respawnLocations.Length);
        this.transform.position = this.respawnLocations[ranIndex].transform.position;
        this.ResetPlayerStateAndMovement();
    }

    [Server]
    public void SetPlayerPostionToWaveSpawn()
    {
        if(!isServer)
            return;

        this.transform.position = this.waveSpawnLocation.transform.position;
        this.ResetPlayerStateAndMovement();
    }

    // Updates the data on the playerInfoManager, this fixes issues such as switching weapons etc
    private void UpdateLocalPlayerInfoManagerData()
    {
        if(isLocalPlayer)
        {
            PlayerMovementUtils.UpdateLocalPlayerInfoManagerData(this.transform.position, this.netId);
        }
    }
}
