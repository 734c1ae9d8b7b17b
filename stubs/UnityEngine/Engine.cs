// Stand-in for the Unity engine, not Unity itself: the device (touches, sensors, one landscape phone
// screen), the log, events and attributes that src/ calls, written from those callers. The host sets
// the device's readings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position;
        public int fingerId;
    }

    public class Gyroscope
    {
        public Quaternion attitude = Quaternion.identity;
        public bool enabled;
        public float updateInterval;
    }

    public class Compass
    {
        public float magneticHeading;
        public bool enabled;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static Vector3 acceleration;
        public static bool compensateSensors;
        public static readonly Gyroscope gyro = new Gyroscope();
        public static readonly Compass compass = new Compass();

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values, where Unity reports the size and density of the actual screen.
        /// </summary>
        public static readonly int width = 1920;
        public static readonly int height = 1080;
        public static readonly float dpi = 400;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            // This gives the machine name, where Unity returns an identifier for the device.
            get { return Environment.MachineName; }
        }
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        // Listeners added or removed by a listener take effect from the next call
        public void Invoke(T value)
        {
            foreach (Action<T> call in listeners.ToArray())
            {
                call(value);
            }
        }
    }

    public class UnityEvent : UnityEvent<object>
    {
        public void AddListener(Action call)
        {
            AddListener(value => call());
        }

        public void Invoke()
        {
            Invoke(null);
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class TextAreaAttribute : Attribute
    {
        /// <summary>
        /// The line counts are dropped here; Unity's attribute keeps them as minLines and maxLines.
        /// </summary>
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
