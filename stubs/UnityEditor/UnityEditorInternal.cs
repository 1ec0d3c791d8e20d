// A plain stand-in of the Unity editor's UnityEditorInternal API, not the editor. This machine has no registry:
// RegistryUtil answers from an in-memory table that the example and the tests fill.
using System;
using System.Collections.Generic;

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        public static bool RunningUnderWindows8()
        {
            return OperatingSystem.IsWindowsVersionAtLeast(6, 2);
        }
    }

    public static class RegistryUtil
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string GetRegistryStringValue32(string subKey, string valueName)
        {
            string value;
            return values.TryGetValue(subKey + "\\" + valueName, out value) ? value : null;
        }

        public static void SetRegistryStringValue32(string subKey, string valueName, string value)
        {
            values[subKey + "\\" + valueName] = value;
        }
    }
}
