// The start: does the Unity editor's part for the WP8 plug-in, and no more. It loads the platform module, shows its
// Build Settings options and each plugin's WP8 settings, stages a build of a Unity project, post-processes it into a
// Visual Studio solution and, with "run", builds that solution and deploys it (MSBuild and the phone are stand-ins in stubs/).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEditor;
using UnityEditor.Modules;
using UnityEditorInternal;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <UnityProject> <BuildFolder> [run]");
            return 2;
        }

        string project = Path.TrimEndingDirectorySeparator(Path.GetFullPath(args[0]));
        string build = Path.GetFullPath(args[1]);
        try
        {
            // The editor works in the Unity project's folder.
            Directory.SetCurrentDirectory(project);
            PlayerSettings.productName = Path.GetFileName(project);

            IPlatformSupportModule module = LoadModule();
            Debug.Log(string.Format("Loaded the {0} module ({1}); ScriptingBackend: {2}",
                module.TargetName, module.JamTarget, PlayerSettings.GetPropertyEnum("ScriptingBackend", BuildTargetGroup.WP8)));

            Debug.Log("Build Settings:");
            IBuildWindowExtension window = module.CreateBuildWindowExtension();
            window.ShowPlatformBuildOptions();
            Debug.Log(string.Format("Build: {0}, Build And Run: {1}, script debugging check box: {2}, profiler check box: {3}",
                window.EnabledBuildButton(), window.EnabledBuildAndRunButton(), window.ShouldDrawScriptDebuggingCheckbox(), window.ShouldDrawProfilerCheckbox()));

            IPluginImporterExtension pluginSettings = module.CreatePluginImporterExtension();
            foreach (PluginImporter importer in PluginImporter.GetImporters(BuildTarget.WP8Player))
            {
                Debug.Log("Plugin " + importer.assetPath + ":");
                pluginSettings.OnPlatformSettingsGUI(importer);
            }

            IBuildPostprocessor postprocessor = module.CreateBuildPostprocessor();
            string playerPackage = Path.Combine(FillRegistry(), "WP8Support");
            Build(postprocessor, build, playerPackage);
            Debug.Log("Made the solution " + Directory.GetFiles(build, "*.sln").Single());

            if (args.Length > 2 && args[2] == "run")
            {
                postprocessor.LaunchPlayer(new BuildLaunchPlayerArgs
                {
                    target = BuildTarget.WP8Player,
                    options = BuildOptions.None,
                    installPath = build,
                    playerPackage = playerPackage
                });
                Debug.Log("Deployed the player to the Windows Phone 8 device.");
            }

            return 0;
        }
        catch (Exception e)
        {
            Debug.LogError(string.Join(" ", e.Message.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));
            return 1;
        }
    }

    // As the editor does: the type in the module's assembly that implements IPlatformSupportModule.
    public static IPlatformSupportModule LoadModule()
    {
        Type type = Assembly.Load("UnityEditor.WP8.Extensions").GetTypes().Single(t => typeof(IPlatformSupportModule).IsAssignableFrom(t));
        var module = (IPlatformSupportModule)Activator.CreateInstance(type);
        module.OnLoad();
        return module;
    }

    public static void Build(IBuildPostprocessor postprocessor, string build, string playerPackage)
    {
        postprocessor.PostProcess(new BuildPostProcessArgs
        {
            installPath = build,
            playerPackage = playerPackage,
            stagingArea = Stage(postprocessor),
            companyName = PlayerSettings.companyName,
            productGUID = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(PlayerSettings.productName)))
        });
    }

    // What the editor's own build steps put in Temp/StagingArea: the script assemblies, the plugins and the streaming assets.
    private static string Stage(IBuildPostprocessor postprocessor)
    {
        string stagingArea = Path.GetFullPath("Temp/StagingArea");
        if (Directory.Exists(stagingArea))
        {
            Directory.Delete(stagingArea, true);
        }

        string managed = Directory.CreateDirectory(Path.Combine(stagingArea, "Data/Managed")).FullName;
        bool shouldRetainStructure;
        foreach (string file in Directory.GetFiles("Library/ScriptAssemblies", "*.dll").Concat(postprocessor.FindPluginFilesToCopy("Assets/Plugins", out shouldRetainStructure)))
        {
            File.Copy(file, Path.Combine(managed, Path.GetFileName(file)));
        }

        string streamingAssets = "Assets/StreamingAssets";
        foreach (string file in Directory.Exists(streamingAssets) ? Directory.GetFiles(streamingAssets, "*", SearchOption.AllDirectories) : new string[0])
        {
            string target = Path.Combine(stagingArea, "Data/StreamingAssets", Path.GetRelativePath(streamingAssets, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }

        return stagingArea;
    }

    // The registry as a machine with the Windows Phone SDK 8.0 and the .NET Framework 4 has it, pointing at stubs/.
    public static string FillRegistry()
    {
        string folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "stubs")))
        {
            folder = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(folder));
        }

        string stubs = Path.Combine(folder, "stubs");
        RegistryUtil.SetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\Framework Reference Assemblies", null, Path.Combine(stubs, "WindowsPhoneSDK/ReferenceAssemblies"));
        RegistryUtil.SetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0", "InstallationFolder", Path.Combine(stubs, "WindowsPhoneSDK"));
        RegistryUtil.SetRegistryStringValue32(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\4.0", "MSBuildToolsPath", Path.Combine(stubs, "MSBuild"));
        return stubs;
    }
}
