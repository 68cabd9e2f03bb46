/*
 * Starts enemy waves when players stand on a trigger. While players are inside, the server adds
 * real elapsed time to nextWaveStartTimer every 0.25 s. After 3 seconds of continuous presence it
 * calls SpawnEnemies on the object named "EnemySpawner" and resets. The player count, the timer
 * and the activator visibility are SyncVars, and their hooks resize the progress bar and show or
 * hide the sprite, collider and bar canvas on clients. Entering and leaving change the player's
 * layer and physics on every peer, but only the server changes the count.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WaveTrigger : NetworkBehaviour
{
    public RectTransform nextWaveStatusBar;

    [SyncVar(hook = "OnNumChanged")]
    int numPlayersInCollider;

    [SyncVar(hook = "OnChangeShowActivator")]
    internal bool showWaveTriggerActivator = false;

    [SyncVar(hook = "OnChangeNextWaveStartTimer")]
    float nextWaveStartTimer = -1;

    /// <summary>
    /// Seconds of occupancy needed; bar width is timer / this * 100, so a full bar is 100 units
    /// wide.
    /// </summary>
    float nextWaveStartTime = 3;

    float updateBarTickTime = 0.25f;

    SpriteRenderer waveTriggerRenderer;

    Collider2D waveTriggerCollider;

    /// <summary>
    /// Real time at the previous tick, used to add only the time elapsed since then.
    /// </summary>
    float lastProcessedTime;

    Canvas progressBarCanvas;

    // Use this for initialization
    void Start ()
    {
        // Zero is the marker the coroutine uses to detect a fresh occupancy.
        nextWaveStartTimer = 0;

        GameObject canvasGameObject = nextWaveStatusBar.gameObject.transform.parent.gameObject;
        progressBarCanvas = canvasGameObject.GetComponent<Canvas>();

        numPlayersInCollider = 0;
        waveTriggerRenderer = GetComponent<SpriteRenderer>();
        waveTriggerCollider = GetComponent<Collider2D>();
        nextWaveStatusBar.sizeDelta = new Vector2(nextWaveStartTimer/nextWaveStartTime*100, nextWaveStatusBar.sizeDelta.y);

        // Only the server runs the timer; setting the SyncVar to true makes the hook show the
        // activator on clients.
        if (isServer)
        {
            showWaveTriggerActivator = true;
            StartCoroutine(UpdateNextWaveSpawnTimer(updateBarTickTime));
        }
    }

    public void OnNumChanged(int numPlayersInCollider)
    {
        // In UNET a SyncVar with a hook is not assigned automatically, so each hook stores the
        // value itself.
        this.numPlayersInCollider = numPlayersInCollider;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Player")
        {
            // An entering player is moved to layer 11 and made kinematic; leaving restores layer 0
            // and a dynamic body.
            collision.gameObject.layer = 11;
            collision.GetComponent<Rigidbody2D>().isKinematic = true;
            if(isServer)
            {
                numPlayersInCollider = numPlayersInCollider + 1;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.tag == "Player")
        {
            collision.gameObject.layer = 0;//DEFAULT LAYER
            collision.GetComponent<Rigidbody2D>().isKinematic = false;
            if (isServer)
            {
                numPlayersInCollider = numPlayersInCollider - 1;
            }
        }
    }

    IEnumerator UpdateNextWaveSpawnTimer(float waitTime)
    {
        while(true)
        {
            yield return new WaitForSeconds(waitTime);

            if(numPlayersInCollider > 0)
            {
                //first time getting touched
                if (nextWaveStartTimer == 0)
                {
                    nextWaveStartTimer = nextWaveStartTimer + 0.01f;
                    lastProcessedTime = Time.realtimeSinceStartup;
                }

                // A disabled collider means the activator was hidden, which cancels the countdown.
                if(waveTriggerCollider.enabled)
                {
                    nextWaveStartTimer = nextWaveStartTimer + (Time.realtimeSinceStartup - lastProcessedTime);
                }
                //interrupted
                else
                {
                    nextWaveStartTimer = 0;
                    numPlayersInCollider = 0;
                }

                // At 0.25 s ticks, the timer passes 3 after about twelve ticks of presence.
                if (nextWaveStartTimer >= nextWaveStartTime)
                {
                    nextWaveStartTimer = 0;
                    //send message to spawn wave!
                    GameObject.Find("EnemySpawner").GetComponent<EnemySpawner>().SpawnEnemies();
                }

                lastProcessedTime = Time.realtimeSinceStartup;

                // The server resizes its own bar here; clients resize theirs in the timer hook.
                nextWaveStatusBar.sizeDelta = new Vector2(nextWaveStartTimer/nextWaveStartTime*100, nextWaveStatusBar.sizeDelta.y);
            }
            else
            {
                nextWaveStartTimer = 0;
                nextWaveStatusBar.sizeDelta = new Vector2(0, nextWaveStatusBar.sizeDelta.y);
            }
        }
    }

    //called when showWaveTriggerActivator is updated
    void OnChangeShowActivator(bool showWaveTriggerActivator)
    {
        this.showWaveTriggerActivator = showWaveTriggerActivator;
        if (showWaveTriggerActivator)
        {
            EnableNextWaveActivator();
        }
        else if (!showWaveTriggerActivator)
        {
            DisableNextWaveActivator();
        }
    }

    //called when nextWaveStartTimer is updated
    void OnChangeNextWaveStartTimer(float nextWaveStartTimer)
    {
        this.nextWaveStartTimer = nextWaveStartTimer;
        //update UI bar
        nextWaveStatusBar.sizeDelta = new Vector2(nextWaveStartTimer / nextWaveStartTime * 100, nextWaveStatusBar.sizeDelta.y);
    }

    /// <summary>
    /// Also clears the timer and count; on the server these SyncVar writes reach clients.
    /// </summary>
    void DisableNextWaveActivator()
    {
        progressBarCanvas.enabled = false;
        waveTriggerRenderer.enabled = false;
        waveTriggerCollider.enabled = false;
        nextWaveStartTimer = 0;
        numPlayersInCollider = 0;
    }

    void EnableNextWaveActivator()
    {
        progressBarCanvas.enabled = true;
        waveTriggerRenderer.enabled = true;
        waveTriggerCollider.enabled = true;
    }
}
