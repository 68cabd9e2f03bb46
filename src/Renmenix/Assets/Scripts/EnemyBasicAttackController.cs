using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;

[NetworkSettings(channel=0, sendInterval=0.1f)]
public class EnemyBasicAttackController : NetworkBehaviour {

	[SerializeField] private float shootRange = 3.0f;
	[SerializeField] private float shootTimeMin = 1.5f;
	[SerializeField] private float shootTimeMax = 2f;
	[SerializeField] private float projectileSpeed = 1.0f;
	[SerializeField] private float projectileLiveTimer = 1.0f;
	public GameObject basicAttackPrefab;

	private EnemyTargetController targetController;
    public bool rotateProjToFaceTarget = false;

    void Start () {
		// Shooting runs only on the server. Clients get the attack animation through
		// RpcAnimateOnClient.
		if (!isServer) {
            this.enabled = false;
            return;
        }
        targetController = GetComponent<EnemyTargetController>();
        StartCoroutine(ShootAtPlayer());		
	}

	[Server]
	IEnumerator ShootAtPlayer () {
		while (true) {
			// Wait random from set range before next projectile is spawned
			float shootTimeSeconds = Random.Range(shootTimeMin, shootTimeMax);

			Transform target = targetController.GetTargetTransform();
			if (target != null && target.gameObject.activeSelf) // Check if we've seen / are pursuing the player, the target isn't null and is active
			{
				float distanceToPlayer = targetController.GetDistanceToTarget();
				// This is a strict comparison: a target exactly at shootRange is not shot.
				if (distanceToPlayer < shootRange) // Check if we are in range
				{
					GetComponent<Animator>().SetTrigger("Attack");
                    RpcAnimateOnClient();
					GetDirAngleThenSpawnProj();
				}
			}
			// The wait is drawn before the target checks. A pass with no target still waits
			// between 1.5 and 2 s with the defaults.
			yield return new WaitForSeconds(shootTimeSeconds);
		}
	}

    // Getting this function name right is really string sensative, using the 'Cmd' letters at the start is all you need to do to get it to work.
    [Command]
    void CmdCreateBasicAttack(float xdir, float ydir, float angleOffset) {
        CreateProjectileNetSpawn(xdir, ydir, angleOffset);
    }

    [ClientRpc]
    void RpcAnimateOnClient() {
        // The host already set the trigger in ShootAtPlayer, so setting it again here would
        // trigger it twice.
        if (!isServer) {
            GetComponent<Animator>().SetTrigger("Attack");
        }
    }


    /// <summary>
    /// The heading gets a random offset of up to 10 degrees either way before the projectile is
    /// spawned.
    /// </summary>
    void GetDirAngleThenSpawnProj() {
		Vector2 normalisedDirection = targetController.GetNormalizedHeadingToTarget();

		// Get offset for projectile
		float angleOffset = Random.Range(-10.0f, 10.0f); // Range of random inaccuracy we give our projectile's angle
				
		// Spawn basic projectile
        CreateProjectileNetSpawn(normalisedDirection.x, normalisedDirection.y, angleOffset);
    }

	void CreateProjectileNetSpawn(float xdir, float ydir, float angleOffset) {
        Quaternion rotationQuat = Quaternion.identity;
        float angle;
        
        if (rotateProjToFaceTarget) {
            // The sprite faces the unrotated heading, while the velocity uses the offset heading.
            // For example, heading (0,1) gives 90 degrees.
            angle = Mathf.Atan2(ydir, xdir) * Mathf.Rad2Deg;
            rotationQuat = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        // The projectile starts 0.5 units above the enemy's position.
        GameObject basicProjectile = Instantiate(basicAttackPrefab, transform.position + new Vector3(0.0f, 0.50f, 0.0f), rotationQuat);
		BasicEnemyProjectile bpp = basicProjectile.GetComponent<BasicEnemyProjectile>();
		// Set projectile direction
		SetProjectileDir(xdir, ydir, angleOffset, ref bpp);
		// The owner is set before NetworkServer.Spawn.
		bpp.ownerNetId = netId;
        // Spawn on network
        NetworkServer.Spawn(basicProjectile);
		Destroy(basicProjectile, projectileLiveTimer);
	}

	void SetProjectileDir(float xdir, float ydir, float angleOffset, ref BasicEnemyProjectile bpp) {
		// A zero offset skips the rotation. Either way the direction is scaled by projectileSpeed,
		// so heading (1,0) at speed 1 gives (1,0).
		if (angleOffset != 0.0f) {
			Vector2 rotatedDirVector = Vector2Extension.Rotate(new Vector2(xdir, ydir), angleOffset);			
			bpp.xDir = rotatedDirVector.x * projectileSpeed;
			bpp.yDir = rotatedDirVector.y * projectileSpeed;
		}
		else {
			bpp.xDir = xdir * projectileSpeed;
			bpp.yDir = ydir * projectileSpeed;
		}
	}
}
