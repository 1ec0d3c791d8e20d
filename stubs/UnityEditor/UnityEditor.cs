// A plain stand-in of the Unity editor's UnityEditor API, not the editor: only what the WP8 plug-in and the example call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public enum MessageType
    {
        Warning
    }

    public enum ScriptingImplementation
    {
        WinRTDotNET
    }

    public enum BuildTargetGroup
    {
        WP8
    }

    public enum BuildTarget
    {
        WP8Player
    }

    [Flags]
    public enum BuildOptions
    {
        None = 0,
        Development = 1
    }

    public static class EditorGUIUtility
    {
        public static GUIContent TextContent(string text)
        {
            return new GUIContent(text);
        }
    }

    public static class EditorStyles
    {
        public static readonly GUIStyle wordWrappedLabel = new GUIStyle();
    }

    public static class EditorGUILayout
    {
        public static void HelpBox(string message, MessageType type)
        {
            Console.WriteLine(type + ": " + message);
        }
    }

    public static class EditorApplication
    {
        public static string applicationContentsPath
        {
            // Unity gives the editor's Data folder here; this stub gives the program's base
            // directory.
            get { return AppContext.BaseDirectory; }
        }
    }

    public static class Unsupported
    {
        // This editor is not built from source.
        public static bool IsSourceBuild()
        {
            return false;
        }
    }

    public static class FileUtil
    {
        public static string NiceWinPath(string path)
        {
            return OperatingSystem.IsWindows() ? path.Replace('/', '\\') : path;
        }
    }

    public static class PlayerSettings
    {
        private static readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public static string productName = "New Unity Project";

        public static string companyName = "DefaultCompany";

        public static void InitializePropertyEnum(string name, Enum value, BuildTargetGroup targetGroup)
        {
            properties.TryAdd(targetGroup + "." + name, value);
        }

        public static object GetPropertyEnum(string name, BuildTargetGroup targetGroup)
        {
            object value;
            return properties.TryGetValue(targetGroup + "." + name, out value) ? value : null;
        }
    }

    // The editor keeps a plugin's settings in the .meta file beside it: here, plain "key: value" lines, the WP8 platform's alone.
    public class PluginImporter
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        public PluginImporter(string assetPath)
        {
            this.assetPath = assetPath;
            string meta = assetPath + ".meta";
            if (File.Exists(meta))
            {
                foreach (string line in File.ReadAllLines(meta).Where(l => l.Contains(':')))
                {
                    int colon = line.IndexOf(':');
                    this.settings[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
        }

        public string assetPath { get; private set; }

        /// <summary>
        /// This stub ignores platformName and reads flat lines from the .meta file; Unity keeps
        /// each platform's data apart.
        /// </summary>
        public string GetPlatformData(string platformName, string key)
        {
            string value;
            return this.settings.TryGetValue(key, out value) ? value : null;
        }

        // One importer for each .dll and .winmd under Assets/ of the Unity project, the working folder.
        public static PluginImporter[] GetImporters(BuildTarget target)
        {
            // Unity returns only the importers of plugins set for the given target; this stub
            // ignores target and returns every .dll and .winmd.
            if (!Directory.Exists("Assets"))
            {
                return new PluginImporter[0];
            }

            return Directory.GetFiles("Assets", "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".winmd", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new PluginImporter(f.Replace('\\', '/')))
                .ToArray();
        }
    }
}
