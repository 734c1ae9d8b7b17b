// The host's part, as Unity would do it: loads the scene, points the sender at the Conductor, turns
// input lines into touches, taps and sensor readings, and runs frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using ConductorConnect;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Milliseconds slept after each frame, so a frame takes at least 20 ms; that equals the 0.02 s
    /// of Time.fixedDeltaTime in the engine used here.
    /// </summary>
    private const int FramePeriod = 20;

    public static int Main(string[] args)
    {
        // Exit codes: 2 for wrong arguments, 1 when the sender rejects the address or port, 0 once
        // input ends.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: example ADDRESS PORT < input");
            return 2;
        }
        if (!Start(args[0], args[1]))
        {
            Console.Error.WriteLine("The sender refused " + args[0] + " " + args[1]);
            return 1;
        }
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
        // After the last line, frames keep running for about one second before the program exits.
        Wait(1000);
        return 0;
    }

    // Loads the scene, points the sender at the Conductor and starts the scene's behaviours
    public static bool Start(string address, string port)
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // These controls are handed to the app as prefabs below. Transform.Find and
        // GameObject.Find match child names exactly, so renaming a child changes what a lookup by
        // that name returns.
        GameObject button = new GameObject("Button");
        button.AddComponent<Button>();
        Child(button, "Text").AddComponent<Text>();
        GameObject slider = new GameObject("Slider");
        slider.AddComponent<Slider>();
        Child(Child(slider, "Handle Slide Area"), "Handle");
        GameObject inputField = new GameObject("InputField");
        Child(inputField, "Placeholder").AddComponent<Text>();
        Child(inputField, "Text").AddComponent<Text>();
        GameObject sensorToggle = new GameObject("SensorToggle");
        sensorToggle.AddComponent<Toggle>();
        Child(sensorToggle, "Label").AddComponent<Text>();

        // This gives 27 channels in this order: the 11 sensor names, then button_L_1 to
        // button_L_4, button_R_1 to 4, slider_L_1 to 4 and slider_R_1 to 4.
        List<Channel> channels = new List<Channel>();
        foreach (string name in new[] { "touchPos_L_x", "touchPos_L_y", "touchPos_R_x", "touchPos_R_y", "acceleration_x", "acceleration_y", "acceleration_z", "compass", "rot_x", "rot_y", "rot_z" })
        {
            channels.Add(new Channel(name));
        }
        foreach (string control in new[] { "button_L_", "button_R_", "slider_L_", "slider_R_" })
        {
            for (int i = 1; i <= 4; i++)
            {
                channels.Add(new Channel(control + i));
            }
        }
        new GameObject("PresetInstance").AddComponent<PresetInstance>().Init("ConductorConnect", new Preset("ConductorConnect", channels).channelNamesAsArray(), 0);

        CCAndroid app = new GameObject("CCAndroid").AddComponent<CCAndroid>();
        app.canvas = canvas.GetComponent<Canvas>();
        app.touchCircle = new GameObject("TouchCircle").AddComponent<Image>();
        app.logo = Child(canvas, "Logo").AddComponent<Image>();
        app.touchDivider = Child(canvas, "TouchDivider").AddComponent<Image>();
        app.buttonPrefab = button;
        app.sliderPrefab = slider;
        app.inputFieldPrefab = inputField;
        app.sensorTogglePrefab = sensorToggle;
        app.quaternionDroid = new GameObject("QuaternionDroid");
        app.highlightColor = new Color(1, 0.6f, 0);
        app.normalColor = new Color(1, 1, 1);

        // The checks run left to right. A rejected address skips parsing the port, and a port that
        // is not an integer, such as "80a", fails before setRemotePort. On any failure, no
        // behaviour gets Start.
        if (!Sender.setRemoteIPAdress(address) || !int.TryParse(port, out int portNumber) || !Sender.setRemotePort(portNumber))
        {
            return false;
        }
        // The array is taken once, so objects made while Start runs get no Start here; the next
        // Frame finds them and sends them Update.
        foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>())
        {
            gameObject.SendMessage("Start");
        }
        return true;
    }

    // Applies one input line, then runs a frame; a line that cannot be read is reported and skipped
    public static void Run(string line)
    {
        // An empty or blank line leaves no words, so words[0] throws IndexOutOfRangeException and
        // the line is reported below.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "touch":
                    // Each pair of numbers makes one touch, with its index as fingerId. "touch 10
                    // 20 30" gives one touch at (10, 20) and ignores 30, and a bare "touch" clears
                    // all touches.
                    Touch[] touches = new Touch[(words.Length - 1) / 2];
                    for (int i = 0; i < touches.Length; i++)
                    {
                        touches[i] = new Touch { fingerId = i, position = new Vector2(Number(words[2 * i + 1]), Number(words[2 * i + 2])) };
                    }
                    Input.touches = touches;
                    break;
                case "click":
                    Find<Selectable>(words[1]).OnPointerClick(null);
                    break;
                case "down":
                    Find<EventTrigger>(words[1]).OnPointerDown(null);
                    break;
                case "up":
                    Find<EventTrigger>(words[1]).OnPointerUp(null);
                    break;
                case "slide":
                    // The slider clamps the number to its range and raises onValueChanged only
                    // when the clamped value differs from the current one.
                    Find<Slider>(words[1]).value = Number(words[2]);
                    break;
                case "tilt":
                    Input.acceleration = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                    break;
                case "attitude":
                    Input.gyro.attitude = new Quaternion(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4]));
                    break;
                case "heading":
                    Input.compass.magneticHeading = Number(words[1]);
                    break;
                case "wait":
                    // This returns before the Frame at the end because Wait runs frames itself, so
                    // "wait 0" runs no frame at all.
                    Wait(int.Parse(words[1]));
                    return;
                default:
                    throw new FormatException("no such command");
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            // Only parse and lookup failures land here, and they skip this line's frame;
            // exceptions of any other type leave Run.
            Console.Error.WriteLine("Cannot read \"" + line + "\": " + e.Message);
            return;
        }
        Frame();
    }

    public static void Wait(int milliseconds)
    {
        // Frames run until the time is reached, each sleeping FramePeriod, so "wait 100" gives
        // about five frames.
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            Frame();
        }
    }

    private static void Frame()
    {
        // One snapshot serves both passes: every object gets Update before any gets FixedUpdate,
        // and objects made during the passes wait for the next frame.
        GameObject[] scene = Object.FindObjectsOfType<GameObject>();
        foreach (GameObject gameObject in scene)
        {
            gameObject.SendMessage("Update");
        }
        foreach (GameObject gameObject in scene)
        {
            gameObject.SendMessage("FixedUpdate");
        }
        Thread.Sleep(FramePeriod);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // As Unity finds it: among the objects shown
    private static T Find<T>(string name) where T : class
    {
        // A missing object and an object without a T component both end in FormatException, so Run
        // reports either as an unreadable line.
        return GameObject.Find(name)?.GetComponent<T>() ?? throw new FormatException("nothing shown is named " + name);
    }

    private static float Number(string word)
    {
        // Invariant culture fixes the decimal point, so "0.5" parses on any system while "0,5"
        // throws FormatException.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }
}
