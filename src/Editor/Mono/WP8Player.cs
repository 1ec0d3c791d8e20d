/*
 * Adapts the editor build window for this platform: when the editor is not running under Windows 8
 * or later, it shows a notice and disables the build buttons, always adds a deprecation warning,
 * and hides the script-debugging and profiler checkboxes. Plugin only holds tag strings.
 */
using UnityEditor.Modules;
using UnityEditorInternal;
using UnityEngine;

namespace UnityEditor.WP8
{
	class WP8BuildWindowExtension : DefaultBuildWindowExtension
	{
		/// <summary>
		/// Starts true and only ShowPlatformBuildOptions sets it false; nothing resets it, so the
		/// buttons reflect the OS check only after that method has run, and stay disabled for this
		/// instance once it fails.
		/// </summary>
		bool enableBuildButton = true;

		public WP8BuildWindowExtension()
		{
		}

		public override void ShowPlatformBuildOptions()
		{
			if (!InternalEditorUtility.RunningUnderWindows8())
			{
				enableBuildButton = false;
				GUILayout.Label(EditorGUIUtility.TextContent("You have to use Windows 8 or greater for this build."), EditorStyles.wordWrappedLabel);
			}

			EditorGUILayout.HelpBox("Support for Windows Phone 8.0 will be removed in Unity 5.3, please switch to Windows Phone 8.1", MessageType.Warning);
		}

		public override bool EnabledBuildButton()
		{
			return enableBuildButton;
		}

		public override bool EnabledBuildAndRunButton()
		{
			// Build and Run follows the same flag as Build.
			return EnabledBuildButton();
		}

		public override bool ShouldDrawScriptDebuggingCheckbox()
		{
			return false;
		}

		public override bool ShouldDrawProfilerCheckbox()
		{
			return false;
		}
	}

	class Plugin
	{
		internal static string cpuTag = "CPU";
		internal static string dontProcessPluginsTag = "DontProcess";
		internal static string placeHolderPathTag = "PlaceholderPath";
	}
}
