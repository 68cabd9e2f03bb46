/*
 * Drives an enemy's 2D physics movement from a networked movement state that only the server
 * writes. On the server, Start seeds the state at the current position, and a coroutine replaces
 * it every updateTime seconds with either a heading toward the target from EnemyTargetController
 * or a stop. The SyncVar carries each new state to clients, whose hook may snap them to the
 * server's position. Every instance, server or client, then steers its Rigidbody2D toward the
 * state's destination in each FixedUpdate and updates animation, facing and draw order.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;

[NetworkSettings(channel = 0, sendInterval = 0.1f)]
public class EnemyMovementController : NetworkBehaviour
{
    // Also uses RigidBody2d

	[SyncVar]
	internal float moveSpeedMultiplier = 1f;

	[SerializeField]
	private float moveSpeed = 1f;

	[SerializeField]
	private float minDistanceToTarget = 0f;

	[SerializeField]
	private float correctPosThereshold = 0.5f;

    private EnemyTargetController targetController;

	[SyncVar(hook = "OnServerStateChanged")]
	private MoveState serverState;

	private float distanceToTarget = -1f;

    private Rigidbody2D ourRB;

	/// <summary>
	/// Seconds between server state updates; SetNewMoveStateUpdateTime retunes it, but only when a
	/// target is present.
	/// </summary>
	private float updateTime = 0.5f;

    /// <summary>
    /// Highest moveNum already applied on this instance. It starts at 0, so the seed state (moveNum
    /// 0) never triggers a correction.
    /// </summary>
    int lastMoveReceived;

	#region setup

	private void Start()
	{
		if (isServer)
		{
			// The seed state's destination equals the current position, so SyncState computes a
			// zero direction and the enemy stays put until the first update arrives.
			serverState = new MoveState 
			{ 
				xPos = transform.position.x, 
				yPos = transform.position.y, 
				xDest = transform.position.x, 
				yDest = transform.position.y,
				moveSpeed = moveSpeed,
				moveNum = 0 
			};
		}

		InitComponents();

		if (isServer)
		{
			StartCoroutine(GetNewMoveStateCR());
		}
	}

	private void InitComponents()
	{
		ourRB = GetComponent<Rigidbody2D>();
		if (isServer)
		{
			targetController = GetComponent<EnemyTargetController>();
		}
	}

	#endregion

    #region main loop

	void FixedUpdate()
	{
        SyncState();
	}

    #endregion

    #region syncing state

	/// <summary>
	/// Runs on every instance in each physics step. For draw order, y = 1.23 gives 12.3, which
	/// rounds to 12, so the order is -12; y = 0.25 gives 2.5, which rounds away from zero to 3, so
	/// the order is -3. Sprites lower on screen therefore get higher orders.
	/// </summary>
	void SyncState()
	{
        MoveState newState = serverState;

        // The direction is recomputed from the current position on every step, so the enemy keeps
        // homing on the destination. When the destination equals the position, normalizing the
        // zero vector gives zero, and velocity becomes zero.
        Vector3 newDir = new Vector3(newState.xDest, newState.yDest) - transform.position;
        newDir = newDir.normalized;

        if (newState.moveSpeed > 0)
        {
            GetComponent<Animator>().SetBool("Moving", true);
        }
        else
        {
            GetComponent<Animator>().SetBool("Moving", false);
        }

        ourRB.velocity = newDir * newState.moveSpeed * moveSpeedMultiplier;
        // Facing is left unchanged when horizontal velocity is exactly zero.
        if(ourRB.velocity.x < 0)
        {
            GetComponent<SpriteRenderer>().flipX = true;
        }
        else if(ourRB.velocity.x > 0)
        {
            GetComponent<SpriteRenderer>().flipX = false;
        }

        //make sure that the guy further down on the screen is drawn in front of the ones further up
        GetComponent<SpriteRenderer>().sortingOrder = (int)Math.Round(transform.position.y * 10, MidpointRounding.AwayFromZero) * -1;	
    }

	/// <summary>
	/// moveNum rises by one with each server update, which lets the client hook tell a fresh state
	/// from one it has already applied.
	/// </summary>
	private struct MoveState
	{
        public int moveNum;
		public float xPos;
		public float yPos;

		public float xDest;
		public float yDest;

        public float moveSpeed;
	}

    void OnServerStateChanged(MoveState newState)
    {
        serverState = newState;

        // Only a state with a newer moveNum can correct the position.
        if (lastMoveReceived < serverState.moveNum)
        {
            Vector3 serverPos = new Vector3(serverState.xPos, serverState.yPos);
            lastMoveReceived = serverState.moveNum;

            // Besides drifting beyond correctPosThereshold, the enemy also snaps whenever the
            // server position lies within 0.5 of the destination, as in stop states where the two
            // coincide. For example, a client 0.3 off on a stop state snaps even though 0.3 is
            // under the default threshold of 0.5.
            if (Vector3.Distance(transform.position, serverPos) > correctPosThereshold || Vector3.Distance(serverPos, new Vector3(serverState.xDest, serverState.yDest)) < 0.5f) //if we're too far away correct our position
            {
                transform.position = serverPos;
            }
        }
    }

    #endregion

    #region server side movement processing

    IEnumerator GetNewMoveStateCR()
    {
        while (true)
        {
            yield return new WaitForSeconds(updateTime);

            // The loop waits before it updates, so the first new state arrives updateTime seconds
            // after Start.
            serverState = GetNewMoveState();
        }
    }

	/// <summary>
	/// Needs targetController, which InitComponents sets only on the server. Each branch increments
	/// moveNum from the current serverState and records the present position for client correction.
	/// </summary>
	MoveState GetNewMoveState()
	{
		Transform target = targetController.GetTargetTransform();
		if (target != null && target.gameObject.activeSelf)
		{
			distanceToTarget = Vector3.Distance(target.position, transform.position);
			SetNewMoveStateUpdateTime();

			// Within minDistanceToTarget the enemy stops and its body becomes kinematic, so
			// physics pushes don't move it. Moving again makes the body dynamic.
			if (distanceToTarget > minDistanceToTarget)
			{
                ourRB.isKinematic = false;
                MoveState newState = new MoveState() 
                {
                    moveNum = serverState.moveNum + 1,
                    xPos = transform.position.x,
                    yPos = transform.position.y,
                    xDest = target.position.x,
                    yDest = target.position.y,
                    moveSpeed = moveSpeed
                };


                return newState;
            }
			else //if the target is in the min radius, stop
			{
                ourRB.isKinematic = true;
				MoveState stopState = new MoveState() 
				{ 
                    moveNum = serverState.moveNum + 1,
					xPos = transform.position.x,
					yPos = transform.position.y,
					xDest = transform.position.x,
					yDest = transform.position.y,
					moveSpeed = 0
				};
				return stopState;
			}
		}
		else
		{
			MoveState stopState = new MoveState() 
			{ 
                moveNum = serverState.moveNum + 1,
				xPos = transform.position.x,
				yPos = transform.position.y,
				xDest = transform.position.x,
				yDest = transform.position.y,
				moveSpeed = 0
			};
			return stopState;
		}
	}

	/// <summary>
	/// For example, a distance of 1.2 gives 0.333 s, 3 gives 0.5 s, and 7 gives 1.5 s; exactly 5
	/// also falls through to 1.5 s.
	/// </summary>
	void SetNewMoveStateUpdateTime() //based on how close we are, increase or decrease the frequency of updates
	{
		if (distanceToTarget < 1.5f)
		{
			updateTime = 0.333f;
		}
		else if(distanceToTarget < 5)
		{
			updateTime = 0.5f;
		}
		else
		{
			updateTime = 1.5f;
		}
	}

    #endregion

}
