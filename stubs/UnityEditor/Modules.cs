// A plain stand-in of the Unity editor's module interfaces (UnityEditor.Modules), not the editor: what a platform module implements.
using System;
using UnityEngine;

namespace UnityEditor.Modules
{
    public struct BuildLaunchPlayerArgs
    {
        public BuildTarget target;
        public BuildOptions options;
        public string installPath;
        public string playerPackage;
    }

    public struct BuildPostProcessArgs
    {
        public string installPath;
        public string playerPackage;
        public string stagingArea;
        public string companyName;
        public Guid productGUID;
    }

    public interface IPlatformSupportModule
    {
        string TargetName { get; }

        string JamTarget { get; }

        void OnLoad();

        IBuildPostprocessor CreateBuildPostprocessor();

        IBuildWindowExtension CreateBuildWindowExtension();

        IPluginImporterExtension CreatePluginImporterExtension();
    }

    public abstract class DefaultPlatformSupportModule : IPlatformSupportModule
    {
        public abstract string TargetName { get; }

        public abstract string JamTarget { get; }

        public virtual void OnLoad()
        {
        }

        public virtual IBuildPostprocessor CreateBuildPostprocessor()
        {
            return null;
        }

        public virtual IBuildWindowExtension CreateBuildWindowExtension()
        {
            return null;
        }

        public virtual IPluginImporterExtension CreatePluginImporterExtension()
        {
            return null;
        }
    }

    public interface IBuildPostprocessor
    {
        void LaunchPlayer(BuildLaunchPlayerArgs args);

        void PostProcess(BuildPostProcessArgs args);

        bool SupportsInstallInBuildFolder();

        string GetExtension(BuildTarget target, BuildOptions options);

        void PostProcessScriptsOnly(BuildPostProcessArgs args);

        bool SupportsScriptsOnlyBuild();

        string GetScriptLayoutFileFromBuild(BuildOptions options, string installPath, string fileName);

        string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure);
    }

    public interface IBuildWindowExtension
    {
        void ShowPlatformBuildOptions();

        bool EnabledBuildButton();

        bool EnabledBuildAndRunButton();

        bool ShouldDrawScriptDebuggingCheckbox();

        bool ShouldDrawProfilerCheckbox();
    }

    public class DefaultBuildWindowExtension : IBuildWindowExtension
    {
        public virtual void ShowPlatformBuildOptions()
        {
        }

        public virtual bool EnabledBuildButton()
        {
            return true;
        }

        public virtual bool EnabledBuildAndRunButton()
        {
            return true;
        }

        public virtual bool ShouldDrawScriptDebuggingCheckbox()
        {
            return true;
        }

        public virtual bool ShouldDrawProfilerCheckbox()
        {
            return true;
        }
    }

    public interface IPluginImporterExtension
    {
        void OnPlatformSettingsGUI(PluginImporter importer);
    }

    // Holds a platform's plugin settings; its inspector prints each setting with the plugin's value, or the default.
    public class DefaultPluginImporterExtension : IPluginImporterExtension
    {
        public class Property
        {
            public Property(string name, string key, object defaultValue, string platformName, params string[] options)
            {
                this.name = name;
                this.key = key;
                this.defaultValue = defaultValue;
                this.platformName = platformName;
                this.options = options;
            }

            public string name;
            public string key;
            public object defaultValue;
            public string platformName;
            public string[] options;
        }

        protected Property[] properties;

        public DefaultPluginImporterExtension(Property[] properties)
        {
            this.properties = properties;
        }

        public virtual void OnPlatformSettingsGUI(PluginImporter importer)
        {
            foreach (Property property in this.properties)
            {
                string choices = property.options.Length > 0 ? " [" + string.Join("|", property.options) + "]" : string.Empty;
                Debug.Log(property.name + ": " + (importer.GetPlatformData(property.platformName, property.key) ?? property.defaultValue) + choices);
            }
        }
    }
}
