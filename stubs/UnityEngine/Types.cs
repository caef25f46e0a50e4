// Stand-in for the Unity engine, not the engine: values, time, input, chance and the log, with
// only the members that the scripts in src/ and the host in play/ call.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    // The stand-in has no rotation.
    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode
    {
        Return, Space, RightArrow, LeftArrow, D, A
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Host side: the key goes down, seen by GetKeyDown for one frame, and is held until released.
        public static void Press(KeyCode key)
        {
            held.Add(key);
            down.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        internal static void EndFrame() => down.Clear();
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * generator.Next(0x1000001) / 0x1000000;

        // The upper end excluded.
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Debug
    {
        // To standard error, so that the screen on standard output stays readable.
        public static void Log(object message) => System.Console.Error.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The objects of the current scene are replaced by those of the named scene.
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class InputField : Behaviour
    {
        // Host side: the field activated last, where typed text goes.
        public static InputField current;
        public string text = "";

        public void Select() => current = this;
        public void ActivateInputField() => current = this;
    }

    public class Button : Behaviour
    {
        // What the scene hooked to the button's click.
        public System.Action onClick;
    }
}
