/*
 * Keeps one persistent instance that holds local player data. The first instance becomes the
 * static instance and survives scene loads, while any later duplicate destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LocalPlayerInfoManager : MonoBehaviour
{
    public static LocalPlayerInfoManager instance = null;

    internal NetworkInstanceId localPlayerNetId;
    internal Vector3 playerPosition;
    internal PlayerMovementController playerMovementController;
    internal GameObject localPlayerGameObj;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

}
