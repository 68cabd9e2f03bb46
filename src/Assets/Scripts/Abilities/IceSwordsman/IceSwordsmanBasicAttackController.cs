/*
 * Handles the local player's mouse basic attack, which fires one projectile and makes every third
 * attack a spread of three at 0, +20 and -20 degrees. The owning client animates, creates
 * unspawned local projectiles with isLocalSpawn set so they appear at once, and sends the
 * direction to a server Command. The server normalizes the direction, checks its own cooldown,
 * animates for others and spawns networked copies. Each attack clears canUse and canMove, and two
 * coroutines restore them after attackDelay and moveDelay. canMove is copied to
 * PlayerMovementController.enableInput every frame, which freezes movement during the swing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings (channel = 0)]
public class IceSwordsmanBasicAttackController : NetworkBehaviour {
	[SerializeField]
	private int mouseInput = 0;

	public bool rotateProjToFaceTarget = true;
	private bool canUse;
	private bool canMove;
	[SerializeField]
	private int attackDamage;
	[SerializeField]
	private float attackProjSpeed = 3;
	[SerializeField]
	private float attackLiveTime = 1;
	public float yCreateOffset = 0.5f;
	public float awayFromPlayerCreateOffset = 0.75f;
	[SerializeField]
	private float attackDelay = 0.55f;
	[SerializeField]
	private float moveDelay = 0.3f;
	[SerializeField]
	private bool modifyProjVelocityBasedOnMoveSpeed = true;
	
	private int attackCount = 0;
	//Server side time from which the next attack command is accepted
	private float nextServerAttackTime;
	public GameObject basicAttackPrefab;
	
	private PlayerMovementController ourPlayerController;
	private SpriteRenderer ourSpriteRenderer;
	// Use this for initialization
	void Start () {
		ourPlayerController = GetComponent<PlayerMovementController> ();
		ourSpriteRenderer = GetComponent<SpriteRenderer> ();

		// The outer check has no effect of its own; only the local player gets CanUse and CanMove
		// set.
		if(isLocalPlayer || isServer){
			if(isLocalPlayer){
				CanUse = true;
				CanMove = true;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!isLocalPlayer){
			return;
		}
		
		CheckForInput ();
		ourPlayerController.enableInput = canMove;
	}

	void CheckForInput(){
		if(Input.GetMouseButton(mouseInput)){
			if(canUse){
				Vector2 dirs = GameUtils.GetDirectionToMouse (transform);

				// With the counter, presses one and two fire single projectiles and press three
				// fires the triple spread and resets to 0, so the pattern repeats every three
				// attacks.
				attackCount++;

				SetCanUseAndStartResetCR (Network.time);

				if(attackCount < 3){
					AnimateAttackAndSetFace (2, dirs.x);
					
					// The local copy shows at once; the server builds its own networked copy from
					// the command.
					CreateProjectileLocal (dirs.x, dirs.y);
					CmdCreateProjectileServer (dirs.x, dirs.y, Network.time);
				}else{
					AnimateAttackAndSetFace (1, dirs.x);

					CreateTripleProjectileLocal(dirs.x, dirs.y);
					CmdCreateTripleProjectileServer (dirs.x, dirs.y, Network.time);

					attackCount = 0;
				}
			}
		}
	}

	#region Animation
	void AnimateAttack(int animation){
		if(animation == 1){
			GetComponent<Animator> ().SetTrigger ("Attack1");
		}else if(animation == 2){
			GetComponent<Animator> ().SetTrigger ("Attack2");
		}
	}

	void AnimateAttackAndSetFace(int animation, float xdir){
		FlipSprite (xdir);
		AnimateAttack (animation);
	}

	void FlipSprite(float xdir){
		// A direction of exactly 0 leaves the current facing unchanged.
		if(xdir < 0){
			ourSpriteRenderer.flipX = true;
		}else if(xdir > 0){
			ourSpriteRenderer.flipX = false;
		}
	}
	#endregion

	#region Projectiles
	private void CreateProjectileLocal(float xdir, float ydir){
		CreateProjectile (xdir, ydir, true, 0);
	}

	private void CreateTripleProjectileLocal(float xdir, float ydir){
		CreateProjectile (xdir, ydir, true, 0);
		CreateProjectile (xdir, ydir, true, 20);
		CreateProjectile (xdir, ydir, true, -20);
	}

	[Command]
	void CmdCreateTripleProjectileServer(float xdir, float ydir, double networkTime){
		// Since this is a Command, the commands is done on server/host
		if(!GameUtils.NormalizeServerDirection(ref xdir, ref ydir) || !GameUtils.IsServerCooldownOver(ref nextServerAttackTime, attackDelay)){
			return;
		}

		// The host's own player was already animated in CheckForInput.
		if(!isLocalPlayer){
			AnimateAttackAndSetFace (1, xdir);
		}
		
		RpcAnimateOnClient (1, xdir);
		
		CreateProjectileNetSpawn (xdir, ydir, 0);
		CreateProjectileNetSpawn (xdir, ydir, 20);
		CreateProjectileNetSpawn (xdir, ydir, -20);
	}
	
	[Command]
	void CmdCreateProjectileServer(float xdir, float ydir, double networkTime){
		// Since this is a Command, the commands is done on server/host
		if(!GameUtils.NormalizeServerDirection(ref xdir, ref ydir) || !GameUtils.IsServerCooldownOver(ref nextServerAttackTime, attackDelay)){
			return;
		}

		if(!isLocalPlayer){
			AnimateAttackAndSetFace (2, xdir);
		}

		RpcAnimateOnClient (2, xdir);

		CreateProjectileNetSpawn (xdir, ydir, 0);
	}

	[Server]
	private void CreateProjectileNetSpawn(float xdir, float ydir, float angleOffset){
		CreateProjectile (xdir, ydir, false, angleOffset);
	}
	
	[ClientRpc]
	private void RpcAnimateOnClient(int animation, float xdir){
		if (!isLocalPlayer && !isServer) {
			AnimateAttackAndSetFace(animation,xdir);
		}
	}

	[ClientRpc]
	private void RpcSetMoveState(bool moveState){
		// This only affects the owner on a remote client; on the host the coroutine already set
		// these values.
		if (isLocalPlayer && !isServer) {
			Debug.LogError ("RESETTING CAN MOVE");
			CanMove = moveState;
			ourPlayerController.enableInput = moveState;
		}
	}

	[ClientRpc]
	private void RpcSetUseState(bool useState){
		if (isLocalPlayer && !isServer) {
			Debug.LogError ("RESETTING CAN USE");
			CanUse = useState;
		}
	}
	
	private void CreateProjectile(float xdir, float ydir, bool isLocal, float angleOffset){

		// Every creation clears canUse, including the server-side copies made from a Command.
		canUse = false;
		
		Quaternion rotation = Quaternion.identity;
		if(rotateProjToFaceTarget){
			var dirVector2 = new Vector2(xdir, ydir);

			if(angleOffset != 0){
				dirVector2 = dirVector2.Rotate(angleOffset);
			}

			// The angle is in degrees around z; for example, direction (0,1) with no offset gives
			// Atan2(1,0) = 90 degrees.
			var dir = Mathf.Atan2(dirVector2.y, dirVector2.x) * Mathf.Rad2Deg;
			rotation = Quaternion.AngleAxis(dir, Vector3.forward);
		}
		
		Vector3 yoffset = new Vector3(0, yCreateOffset, 0);
		
		float xpush = 1 * xdir;
		float ypush = 1 * ydir;
		
		// The spawn point is the player position, plus yCreateOffset up, plus
		// awayFromPlayerCreateOffset along the unrotated direction. With direction (1,0) and the
		// defaults, that is (0.75, 0.5), the same point for all three spread projectiles.
		Vector3 bulletCreationOffset = new Vector3(awayFromPlayerCreateOffset * xpush, awayFromPlayerCreateOffset * ypush);
		
		GameObject bulletInstance = Instantiate (basicAttackPrefab, transform.position + yoffset + bulletCreationOffset, rotation);
		
		BasicPlayerProjectile bpp = bulletInstance.GetComponent<BasicPlayerProjectile> ();
		
		SetProjectileComponentValues(xdir, ydir, isLocal, angleOffset, bpp);
		
		// Only server-side copies are network-spawned; local copies exist only on the owner's
		// client and are destroyed after attackLiveTime.
		if (!isLocal && isServer) {
			NetworkServer.Spawn (bulletInstance);
		}
		
		Destroy (bulletInstance, attackLiveTime);
	}

	private void SetProjectileComponentValues(float xdir, float ydir, bool isLocal, float angleOffset, BasicPlayerProjectile bpp){
		SetProjectileDir(xdir, ydir, angleOffset, ref bpp);
		bpp.ownerNetId = netId;
		bpp.isLocalSpawn = isLocal;
	}

	private void SetProjectileDir(float xdir, float ydir, float angleOffset, ref BasicPlayerProjectile bpp){
		var xSpeedDiff = 0f;
		var ySpeedDiff = 0f;

		// Half of the player's current input times move speed is added to the velocity. For
		// example, with attackProjSpeed 3, direction (1,0), input (1,0) and speed 4, xDir = 3 + 2
		// = 5.
		if (modifyProjVelocityBasedOnMoveSpeed) {
			xSpeedDiff = ourPlayerController.CurrentInput.x * ourPlayerController.CurrentMoveSpeed * 0.5f;
			ySpeedDiff = ourPlayerController.CurrentInput.y * ourPlayerController.CurrentMoveSpeed * 0.5f;
		}
		
		// Spread projectiles move along their rotated direction, which matches the sprite
		// rotation, while the movement bonus is not rotated.
		if (angleOffset != 0) {
			var modifiedVector2 = new Vector2(xdir, ydir);
			modifiedVector2 = modifiedVector2.Rotate(angleOffset);

			bpp.xDir = modifiedVector2.x * attackProjSpeed + xSpeedDiff;
			bpp.yDir = modifiedVector2.y * attackProjSpeed + ySpeedDiff;
		} else {
			bpp.xDir = xdir * attackProjSpeed + xSpeedDiff;
			bpp.yDir = ydir * attackProjSpeed + ySpeedDiff;
		}
	}
	#endregion 

	#region Input
	private bool CanUse{
		get{
			return canUse;
		}
		set{ 
			canUse = value;
		}
	}

	private bool CanMove{
		get{
			return canMove;
		}
		set{ 
			canMove = value;
			// Setting CanMove also updates the movement controller at once, rather than waiting
			// for the next Update.
			ourPlayerController.enableInput = value;
		}
	}

	/// <summary>
	/// After attackDelay the attack is re-enabled here and on the owning client through
	/// RpcSetUseState; the timeDiff argument is not read.
	/// </summary>
	private IEnumerator ResetCanUse(double timeDiff){
		yield return new WaitForSeconds (attackDelay);
		CanUse = true;
		RpcSetUseState (true);
	}

	/// <summary>
	/// The two timers run independently; with the defaults, movement returns after 0.3 s while the
	/// next attack waits 0.55 s.
	/// </summary>
	private void SetCanUseAndStartResetCR(double timeDiff){
		CanUse = false;
		CanMove = false;
		StartCoroutine (ResetCanUse (timeDiff));
		StartCoroutine (ResetCanMove(timeDiff));
	}

	/// <summary>
	/// After moveDelay, movement is restored here and on the owning client through RpcSetMoveState.
	/// </summary>
	private IEnumerator ResetCanMove(double timeDiff){
		yield return new WaitForSeconds (moveDelay);
		CanMove = true;
		RpcSetMoveState (true);
	}
	#endregion

}
