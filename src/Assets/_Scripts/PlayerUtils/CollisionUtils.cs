/*
 * Tests whether a short step in a direction is clear by casting three 0.3-unit rays from points
 * spread around an origin against a layer mask. It returns true only when none of the rays hits a
 * collider, and it draws the rays green or red for debugging.
 */
using UnityEngine;

public static class CollisionUtils {

    public static void SetRayCastOriginOffsets(Vector2 dir, ref Vector3[] rayCastOffsets) {
        float rayCastDistance = .15f;
        // Any nonzero y selects the vertical layout, so diagonal directions use it too. Two rays
        // sit 0.15 to each side on x, and one sits 0.15 ahead along y. The array needs at least
        // three slots.
        if (dir.y != 0f) {
            rayCastOffsets[0] = new Vector3(-rayCastDistance, 0);
            rayCastOffsets[1] = new Vector3(rayCastDistance, 0);
            rayCastOffsets[2] = new Vector3(0, dir.y * rayCastDistance);
        } else {
            rayCastOffsets[0] = new Vector3(0, -rayCastDistance);
            rayCastOffsets[1] = new Vector3(0, rayCastDistance);
            rayCastOffsets[2] = new Vector3(dir.x * rayCastDistance, 0);
        }
    }

    /// <summary>
    /// Returns true when the way is clear and false on any hit, so the name's "results" means "free
    /// to move".
    /// </summary>
    public static bool GetRayCastResultsInDirection(Vector3 origin, Vector2 dir, int collision_layer_mask) {
        Vector3[] rayCastOffsets = new Vector3[3];
        SetRayCastOriginOffsets(dir, ref rayCastOffsets);


        var posRayCastHit2D = Physics2D.Raycast(
            origin + rayCastOffsets[0],
            dir,
            .3f,
            collision_layer_mask
            );

        var negRayCastHit2D = Physics2D.Raycast(
            origin + rayCastOffsets[1],
            dir,
            .3f,
            collision_layer_mask
            );

        var middleRayCastHit2D = Physics2D.Raycast(
            origin + rayCastOffsets[2],
            dir,
            .3f,
            collision_layer_mask
            );

        // A single hit among the three rays blocks the direction.
        if (posRayCastHit2D.collider != null || negRayCastHit2D.collider != null || middleRayCastHit2D.collider != null) {
            DrawDebugRays(origin, dir, rayCastOffsets, Color.red);
            return false;
        } else {
            DrawDebugRays(origin, dir, rayCastOffsets, Color.green);
            return true; 
        }


    }

    public static void DrawDebugRays(Vector3 origin, Vector2 dir, Vector3[] rayCastOffsets, Color color) {
        // The drawn length matches the 0.3 cast distance, so the lines show exactly what was
        // tested.
        Debug.DrawRay(origin + rayCastOffsets[0], dir * .3f, color);
        Debug.DrawRay(origin + rayCastOffsets[1], dir * .3f, color);
        Debug.DrawRay(origin + rayCastOffsets[2], dir * .3f, color);
    }

}
