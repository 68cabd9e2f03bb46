/*
 * Flashes a sprite by toggling its color several times in quick succession, then sets a final
 * color. Start caches the renderer and its starting color, which later flashes treat as the normal
 * color. The guarded entry points skip a request while isColorFlashing is set, but
 * ForceDoColorFlashCR starts a flash regardless. Each coroutine calls its FlashSpriteRenderer
 * overload once per frame, and that overload toggles only after at least flashspeed seconds have
 * built up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpriteFlasher : MonoBehaviour
{
    private SpriteRenderer srenderer;
    private Color originalColor;
    private bool isColorFlashing = false;

	void Start ()
    {
        srenderer = GetComponent<SpriteRenderer>();
        originalColor = srenderer.color;
	}
	
    public void DoColorFlashCR(Color color)
    {
        if(!isColorFlashing)
        {
            StartCoroutine(DoColorFlash(color));
        }
    }

    public void ForceDoColorFlashCR(Color color)
    {
        StartCoroutine(DoColorFlash(color));
    }
    public void DoColorFlashCR(Color color, Color otherColor)
    {
        if (!isColorFlashing)
        {
            StartCoroutine(DoColorFlash(color, otherColor));
        }
    }

    IEnumerator DoColorFlash(Color color)
    {
        // Starting above flashspeed makes the first toggle happen on the first frame. With 5
        // flashes at least 0.1 s apart, the sequence is color, original, color, original, color,
        // and then the original color is restored.
        float lastFTime = 0.5f;
        int flashed = 0;
        float flashspeed = 0.1f;
        int flashes = 5;
        isColorFlashing = true;

        while (flashed < flashes)
        {
            FlashSpriteRenderer(color, ref lastFTime, ref flashed, flashspeed);
            yield return null;
        }
        isColorFlashing = false;
        if ((srenderer != null))
        {
            srenderer.color = originalColor; //just to make sure
        }

    }

    void FlashSpriteRenderer(Color color, ref float lastFTime, ref int flashed, float flashspeed)
    {
        lastFTime += Time.deltaTime;
        if (lastFTime >= flashspeed)
        {
            if ((srenderer != null))
            {
                // Any color other than originalColor, including one set elsewhere, counts as
                // flashed, so the toggle restores originalColor.
                if (srenderer.color == originalColor)
                {
                    srenderer.color = color;
                }
                else
                {
                    srenderer.color = originalColor;
                }
            }
            // A toggle is counted even when the renderer is gone, so the loop still ends.
            flashed++;
            lastFTime = 0;
        }
    }

    /// <summary>
    /// Uses the same timing as the single-color flash, but alternates between the two given colors
    /// and ends on otherColor instead of originalColor.
    /// </summary>
    IEnumerator DoColorFlash(Color color, Color otherColor)
    {
        float lastFTime = 0.5f;
        int flashed = 0;
        float flashspeed = 0.1f;
        int flashes = 5;
        isColorFlashing = true;

        while (flashed < flashes)
        {
            FlashSpriteRenderer(color, otherColor, ref lastFTime, ref flashed, flashspeed);
            yield return null;
        }
        isColorFlashing = false;
        if ((srenderer != null))
        {
            srenderer.color = otherColor; //just to make sure
        }
    }

    void FlashSpriteRenderer(Color color, Color otherColor, ref float lastFTime, ref int flashed, float flashspeed)
    {
        lastFTime += Time.deltaTime;
        if (lastFTime >= flashspeed)
        {
            if ((srenderer != null))
            {
                if (srenderer.color == otherColor)
                {
                    srenderer.color = color;
                }
                else
                {
                    srenderer.color = otherColor;
                }
            }
            flashed++;
            lastFTime = 0;
        }
    }

}
