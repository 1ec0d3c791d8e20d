// A plain stand-in of the Unity editor's UnityEngine API, not the engine: the GUI calls print what they draw, a line each.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text;
    }

    public class GUIStyle
    {
    }

    public static class GUILayout
    {
        public static void Label(GUIContent content, GUIStyle style)
        {
            Console.WriteLine(content.text);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
