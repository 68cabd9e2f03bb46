using UnityEngine;


/**
 * Class to hold static Utility Methods for Movement Logic
*/
public static class GameUtils {
    //How much earlier than its delay a client's command may reach the server, since network delay varies between commands
    public const float serverCommandTolerance = 0.1f;

    //Server side cooldown of a client's ability command: false while it is not over, else books the next use.
    //Booked from the last use, not from the arrival, so early arrivals still average one use per delay.
    public static bool IsServerCooldownOver(ref float nextServerUseTime, float delay) {
        if (Time.time < nextServerUseTime - serverCommandTolerance) {
            return false;
        }
        // Example with delay 1 and next use at 10: a command at 9.95 passes and books 11. A
        // command at 10.5 books 11.5.
        nextServerUseTime = Mathf.Max(Time.time, nextServerUseTime) + delay;
        return true;
    }

    //A client's attack direction as the server takes it: false when it is not a finite number, else normalized
    public static bool NormalizeServerDirection(ref float xdir, ref float ydir) {
        if (float.IsNaN(xdir) || float.IsNaN(ydir) || float.IsInfinity(xdir) || float.IsInfinity(ydir)) {
            return false;
        }
        // A zero vector stays zero and still returns true, so callers get (0,0).
        Vector2 direction = new Vector2(xdir, ydir).normalized;
        xdir = direction.x;
        ydir = direction.y;
        return true;
    }

    public static Vector2 GetInput() {
        float moveHorizontal = Input.GetAxisRaw("Horizontal");
        float moveVertical = Input.GetAxisRaw("Vertical");
        return new Vector2(moveHorizontal, moveVertical);
    }

    /// <summary>
    /// Chance is a percent. The roll is 1..100 because the int max is exclusive, so 0 or less is
    /// never true and 100 or more is always true.
    /// </summary>
    public static bool isRandomChance(int chance) {
        int roll = UnityEngine.Random.Range(1, 101);
        if (roll > chance) {
            return false;
        } else {
            return true;
        }
    }

    public static Vector2 GetDirectionToMouse(Transform source) {
        // Needs a camera tagged MainCamera. The z of the world point is dropped.
        Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector2 vToMouse = (mousePosition - (Vector2)source.position);
        Vector2 dir = vToMouse.normalized;
        return dir;
    }

    public static Vector2 GetDirectionToMouse(Transform source, Vector2 offset)
    {
        Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Aims from source.position plus offset rather than from the pivot.
        Vector2 vToMouse = (mousePosition - (Vector2)source.position - offset);
        Vector2 dir = vToMouse.normalized;
        return dir;
    }

    public static Vector2 GetPositionOfMouse()
    {
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    public static GameObject FindClosestPlayer(Transform mytransform) {
        var players = GameObject.FindGameObjectsWithTag("Player");
        GameObject closest = null;
        float distance = Mathf.Infinity;
        Vector3 position = mytransform.position; //start value won't matter because that's how Infinity works
        foreach (GameObject go in players) {
            Vector3 diff = go.transform.position - position;
            // Squared distance is enough to compare and saves a square root. Returns null when
            // nothing is tagged Player.
            float curDistance = diff.sqrMagnitude;
            if (curDistance < distance) {
                closest = go;
                distance = curDistance;
            }
        }
        return closest;
    }

    internal static GameObject FindClosestPlayerExcluding(Transform mytransform, GameObject playerTarget) {
        // playerTarget must not be null, since its instance ID is logged here.
        Debug.LogFormat("Finding nearest player for  {0} excluding GO, {1}", mytransform.gameObject.GetInstanceID(), playerTarget.GetInstanceID());
        var players = GameObject.FindGameObjectsWithTag("Player");
        GameObject closest = null;
        float distance = Mathf.Infinity;
        Vector3 position = mytransform.position; //start value won't matter because that's how Infinity works
        foreach (GameObject currentPlayerGO in players) {
            if (currentPlayerGO != playerTarget) {
                Vector3 diff = currentPlayerGO.transform.position - position;
                float curDistance = diff.sqrMagnitude;
                if (curDistance < distance) {
                    closest = currentPlayerGO;
                    distance = curDistance;
                }
            }
        }
        return closest;
    }

    internal static GameObject[] FindPlayerSpawns() {
        return GameObject.FindGameObjectsWithTag("PlayerRespawn");
    }

    internal static GameObject FindWaveSpawn() {
        return GameObject.FindGameObjectWithTag("WaveSpawn");
    }
}
