/*
 * Chooses and holds the target an enemy pursues, on the server only. Start runs two coroutines:
 * one picks the closest player every checkTargetTime seconds whenever there is no target, and the
 * other clears the record of the last hitter every resetLastHitMeTime seconds.
 * SetTargetForLastHitMe redirects the enemy to whoever hit it, and the getters expose the target,
 * its ids and its heading.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

[NetworkSettings(channel = 0)]
public class EnemyTargetController : NetworkBehaviour
{
	private Transform target;
    private NetworkInstanceId? targetNetId;
	private NetworkInstanceId? lastHitMeNetId;
	private float resetLastHitMeTime = 3f;
	private float checkTargetTime = 3f;

	#region initialization
	void Start()
	{
		if (!isServer) //this logic only runs on the server
		{
			return;
		}

		StartCoroutine(ResetLastHitMeCR());
		StartCoroutine(CheckTargetCR());
	}

	[Server]
	IEnumerator ResetLastHitMeCR()
	{
		while(true)
		{
			// Clears before waiting, so the first clear happens at Start and a hitter id lasts at
			// most resetLastHitMeTime seconds.
			lastHitMeNetId = null;
			yield return new WaitForSeconds(resetLastHitMeTime);
		}
	}

	[Server]
	IEnumerator CheckTargetCR()
	{
		while (true)
		{
			CheckAndSetTarget();
			yield return new WaitForSeconds(checkTargetTime);
		}
	}
	#endregion

	#region getters
	[Server]
	internal Transform GetTargetTransform()
	{
		return target;
	}

    [Server]
    internal NetworkInstanceId? GetTargetNetId()
    {
        return targetNetId;
    }

	[Server]
	internal NetworkInstanceId? GetLastHitMeNetId()
	{
		return lastHitMeNetId;
	}

	[Server]
	internal Vector2 GetHeadingToTarget()
	{
		if(target == null)
		{
			return Vector2.zero;
		}
		else
		{
			// Assigning to a Vector2 drops z. With no target, both heading and distance are zero.
			Vector2 dir = target.position - transform.position;
			return dir;
		}
	}

	[Server]
	internal float GetDistanceToTarget()
	{
		return GetHeadingToTarget().magnitude;
	}

	[Server]
	internal Vector2 GetNormalizedHeadingToTarget()
	{
		if (target == null)
		{
			return Vector2.zero;
		}
		else
		{
			Vector2 dir = GetHeadingToTarget();
			return dir.normalized;
		}
	}
	#endregion

	#region functionality
	[Server]
	void CheckAndSetTarget()
	{
		// An existing target is kept. A destroyed target object compares equal to null in Unity,
		// which lets a new target be picked.
		if (target == null)
		{
			GameObject closest = GameUtils.FindClosestPlayer(transform);
			if (closest != null)
			{
				target = closest.transform;
                targetNetId = closest.GetComponent<NetworkIdentity>().netId;
			}
		}
	}

	[Server]
	internal void SetTargetForLastHitMe(NetworkInstanceId netIdHitter)
	{
		// A hit from the current target changes nothing, not even lastHitMeNetId. For example, an
		// enemy targeting 5 and hit by 7 switches its target to 7 and records 7.
		if (targetNetId == null || netIdHitter != targetNetId.GetValueOrDefault())
		{
			GameObject lasthitter = NetworkServer.FindLocalObject(netIdHitter);

			if (lasthitter != null)
			{
				target = lasthitter.transform;
				targetNetId = netIdHitter;
				lastHitMeNetId = netIdHitter;
			}
		}
	}
	#endregion
}
