/*
 * Tracks an enemy's health on the server: each hit subtracts damage, destroys the enemy at zero or
 * below, and otherwise makes the first hitter its target.
 */
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings (channel = 0)]
public class EnemyHealth : NetworkBehaviour {

	public const int maxHealth = 100;
	public int currentHealth = maxHealth;

	EnemyTargetController targetController;

	void Start () {
        if (!isServer) {
			return;
		}
        // Fetched only on the server, the only place TakeDamage proceeds.
        targetController = GetComponent<EnemyTargetController>();
	}

	[Server]
	public void TakeDamage (int amount, int playerNumberHitter, NetworkInstanceId netIdHitter) {
        if (!isServer) {
			return;
		}

        currentHealth -= amount;

        if (currentHealth <= 0) {
            Destroy(gameObject);
        }
        else {
            // Later hitters leave an existing target in place.
            if (!targetController.GetLastHitMeNetId().HasValue) {
				 // Only set the target if one currently isn't set
                 targetController.SetTargetForLastHitMe(netIdHitter);
            }
		}
	}
}
