// The game's start: builds the arena, then plays it from typed commands, one a line, until the input ends.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Printed at start and echoed after any line that no case below accepts.
    /// </summary>
    const string Help = "commands: key K | host | stop | move X Y | aim X Y | hold B | release B | click B | wait S | show";

    public static void Main()
    {
        ChooseHeroNetworkManager manager = Arena.Build();
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string answer = Command(manager, line.Trim());
            if (answer != null)
            {
                Console.WriteLine(answer);
            }
        }
    }

    // Carries out one command; returns what it has to say, or null.
    public static string Command(ChooseHeroNetworkManager manager, string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines beginning with # are skipped, so command scripts can carry
        // remarks.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return null;
        }
        // A word that does not parse becomes NaN, and NaN fails every numeric guard below. For
        // example, "wait x" gives NaN, NaN >= 0 is false, and the line reaches default.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        // True for exactly one number that is 0, 1 or 2, as the mouse-button commands need.
        bool button = numbers.Length == 1 && (numbers[0] == 0 || numbers[0] == 1 || numbers[0] == 2);
        switch (words[0])
        {
            case "key" when words.Length == 2:
                // Key presses are cleared at the end of each frame, so one frame is run here for
                // the scripts to see this press.
                Input.PressKey(words[1]);
                Engine.Run(1);
                return null;
            case "host" when words.Length == 1:
                manager.StartHost();
                Engine.Run(1);
                return null;
            case "stop" when words.Length == 1:
                manager.StopHost();
                Engine.Run(1);
                return null;
            // Each axis takes only -1, 0 or 1. No frame runs here, and the value holds until the
            // next move.
            case "move" when numbers.Length == 2 && numbers.All(n => n == -1 || n == 0 || n == 1):
                Input.SetAxis("Horizontal", numbers[0]);
                Input.SetAxis("Vertical", numbers[1]);
                return null;
            case "aim" when numbers.Length == 2 && numbers.All(float.IsFinite):
                Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(numbers[0], numbers[1]));
                return null;
            case "hold" when button:
            case "release" when button:
                // Hold and release share this body. Only hold presses the button, and the state
                // stays until changed.
                Input.SetMouseButton((int)numbers[0], words[0] == "hold");
                return null;
            case "click" when button:
                // The button is down for exactly one frame and is up again before the next
                // command.
                Input.SetMouseButton((int)numbers[0], true);
                Engine.Run(1);
                Input.SetMouseButton((int)numbers[0], false);
                return null;
            case "wait" when numbers.Length == 1 && numbers[0] >= 0:
                // The time is rounded to whole 0.02 s frames: wait 0.5 runs 25 frames, and wait
                // 0.005 runs none.
                Engine.RunSeconds(numbers[0]);
                return null;
            case "show" when words.Length == 1:
                return Show();
            default:
                return "? " + line + " (" + Help + ")";
        }
    }

    // What the screen shows: the time, the selection screen or the HUD, and every sprite in view.
    public static string Show()
    {
        var screen = new StringWriter();
        screen.WriteLine("time {0:F2}", Time.time);
        GameObject selector = GameObject.Find("Selector");
        if (selector != null)
        {
            screen.WriteLine("selection screen: selector at x {0}", selector.transform.localPosition.x);
        }
        RectTransform bar = GameObject.Find("NextWaveStatusBar")?.GetComponent<RectTransform>();
        screen.WriteLine("HP {0}  shield {1}  wave bar {2}", GameObject.Find("HpText").GetComponent<Text>().text,
            GameObject.Find("ShieldText").GetComponent<Text>().text, bar == null ? "-" : (bar.sizeDelta.x / 100).ToString("P0"));
        // Only objects with an enabled sprite renderer are listed, in the order they were made.
        foreach (GameObject obj in Engine.Scene.Where(o => o.GetComponent<SpriteRenderer>() is SpriteRenderer s && s.enabled))
        {
            var identity = obj.GetComponent<UnityEngine.Networking.NetworkIdentity>();
            Color color = obj.GetComponent<SpriteRenderer>().color;
            EnemyHealth health = obj.GetComponent<EnemyHealth>();
            // The netId shows only once the object is spawned, since ids start at 1. The colour
            // shows only when it is not white, and hp only on objects with EnemyHealth.
            screen.WriteLine("  {0}{1}{2} at {3}{4}{5}", obj.name, identity != null && identity.netId.Value > 0 ? " netId " + identity.netId : "",
                identity != null && identity.isLocalPlayer ? " local" : "", (Vector2)obj.transform.position,
                color == Color.white ? "" : " " + color, health == null ? "" : " hp " + health.currentHealth);
        }
        return screen.ToString().TrimEnd();
    }
}
