/*
 * Static helpers for the player movement controller. They set facing and the walk animation from
 * input and derive sorting order from y. They also build the MoveState values exchanged for
 * numbered input requests, check collisions ahead of the shadow, and write local player data into
 * the LocalPlayerInfoManager singleton. A normal move step sets warpPlayer false, while base and
 * reset states set it true and take their position from a transform.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class PlayerMovementUtils {

    internal static void AnimateOnInput(PlayerMovementController.InputRequest input, Animator ourAnimator, SpriteRenderer srenderer, Transform shadowTransform) {
        AnimateOnInput(input.xInput, input.yInput, ourAnimator, srenderer, shadowTransform);
    }

    internal static void AnimateOnInput(float xInput, float yInput,  Animator ourAnimator, SpriteRenderer srenderer, Transform shadowTransform) {

        // The shadow moves to ±0.1 only when its x is nonzero, so a shadow centred at 0 stays
        // centred. A zero xInput keeps the current facing.
        if (xInput < 0) {
            srenderer.flipX = true;
            if (shadowTransform.localPosition.x != -.1f && shadowTransform.localPosition.x != 0)
                shadowTransform.localPosition = new Vector3(-.1f, shadowTransform.localPosition.y, shadowTransform.localPosition.z);
        } else if (xInput > 0) {
            srenderer.flipX = false;
            if (shadowTransform.localPosition.x != .1f && shadowTransform.localPosition.x != 0)
                shadowTransform.localPosition = new Vector3(.1f, shadowTransform.localPosition.y, shadowTransform.localPosition.z);
        }

        // Vertical input alone also counts as moving.
        if (xInput != 0 || yInput != 0) {
            ourAnimator.SetBool("Moving", true);
        } else {
            ourAnimator.SetBool("Moving", false);
        }
    }

    internal static int GetSortingOrder(float yPos) {
        // Example: yPos 1.25 gives 12.5, which rounds away from zero to 13, so the order is −13. A
        // higher y gets a lower order and draws behind.
        return (int)System.Math.Round(yPos * 10, System.MidpointRounding.AwayFromZero) * -1;
    }

    internal static PlayerMovementController.MoveState GetBaseState(float moveSpeed, Vector3 position) {
        return new PlayerMovementController.MoveState {
            xPos = position.x,
            yPos = position.y,
            moveSpeed = moveSpeed,
            warpPlayer = true,
            moveNum = 0
        };
    }

    internal static PlayerMovementController.MoveState GetNewMoveState(PlayerMovementController.MoveState prev, PlayerMovementController.InputRequest request, float moveSpeed) {

        // Each request moves by input × 0.1 × moveSpeed per axis. Example: moveSpeed 2 with input
        // (1, 1) adds 0.2 to both x and y.
        return new PlayerMovementController.MoveState() {
            moveNum = request.inputNum,
            xPos = prev.xPos + (request.xInput * (0.1f * moveSpeed)),
            yPos = prev.yPos + (request.yInput * (0.1f * moveSpeed)),
            warpPlayer = false,
            moveSpeed = moveSpeed
        };
    }

    internal static PlayerMovementController.MoveState ReturnOldStateAsNew(PlayerMovementController.MoveState prev, int requestNum, float moveSpeed) {
        // Keeps the previous position but takes the new request's number and speed, so the reply
        // still carries the request number.
        PlayerMovementController.MoveState newState = prev;
        newState.moveNum = requestNum;
        newState.moveSpeed = moveSpeed;
        return newState;
    }

    /// <summary>
    /// moveNum is passed through so the reset can be matched to the request that caused it.
    /// </summary>
    internal static PlayerMovementController.MoveState GetResetState(float moveSpeed, int moveNum, Transform transform) {
        Debug.Log("PMS: Returning Reset State");
        return new PlayerMovementController.MoveState {
            xPos = transform.position.x,
            yPos = transform.position.y,
            moveSpeed = moveSpeed,
            warpPlayer = true, 
            moveNum = moveNum 
        };
    }

    internal static bool CheckIfDirValid(Vector2 inputDir, Vector3 shadowPosition, int collisionLayers) {
        // True means no collider lies within 0.3 units ahead of the shadow in inputDir.
        return CollisionUtils.GetRayCastResultsInDirection(shadowPosition, inputDir, collisionLayers);
    }

    internal static void UpdateLocalPlayerInfoManagerData(Vector3 playerpos, NetworkInstanceId netId) {
        // The player's position and network id are refreshed here, while the controller and game
        // object are set once in SetStartPlayerInfoManagerData.
        LocalPlayerInfoManager.instance.playerPosition = playerpos;
        LocalPlayerInfoManager.instance.localPlayerNetId = netId;
    }

    internal static void SetStartPlayerInfoManagerData(Vector3 playerpos, NetworkInstanceId netId, PlayerMovementController controller, GameObject playerObj) {
        LocalPlayerInfoManager.instance.localPlayerNetId = netId;
        LocalPlayerInfoManager.instance.localPlayerGameObj = playerObj;
        LocalPlayerInfoManager.instance.playerPosition = playerpos;
        // The stored controller is what the projectile code reads to tell whether the local player
        // is the server.
        LocalPlayerInfoManager.instance.playerMovementController = controller;
    }
}
