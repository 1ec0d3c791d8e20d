/*
 * Declares the three WP8 plugin settings, which PostProcessWinRT.ApplyPluginSettings reads back
 * through the same tags: CPU (AnyCPU or one of PostProcessWP80.SupportedArchs, AnyCPU by default),
 * don't-process (false) and placeholder path (empty).
 */
using System.Linq;
using UnityEditor.Modules;

namespace UnityEditor.WP8
{
    // A plugin's WP8 settings, keyed by the Plugin tags.
    internal sealed class WP8PluginImporterExtension : DefaultPluginImporterExtension
    {
        public WP8PluginImporterExtension()
            : base(new[]
            {
                new Property("CPU", Plugin.cpuTag, "AnyCPU", "WP8", new[] { "AnyCPU" }.Concat(PostProcessWP80.SupportedArchs).ToArray()),
                new Property("Don't process", Plugin.dontProcessPluginsTag, false, "WP8"),
                new Property("Placeholder", Plugin.placeHolderPathTag, string.Empty, "WP8")
            })
        {
        }
    }
}
