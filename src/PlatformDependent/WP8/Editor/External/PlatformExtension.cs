/*
 * Hooks the WP8 target into the editor's platform-module system and supplies the postprocessor
 * that runs after a player build. TargetExtension names the target, sets the scripting backend
 * setting on load, and hands out a build postprocessor, a plugin importer extension and a build
 * window extension. BuildPostprocessor passes post-processing to PostProcessWP80 and chooses which
 * plugin DLLs, symbol files and .winmd files get copied. To launch, it builds the generated Visual
 * Studio solution with MSBuild and then deploys the resulting .xap through a runner tool, so Build
 * must succeed before Run gets its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.WP8
{
    internal sealed class TargetExtension : DefaultPlatformSupportModule
    {
        public TargetExtension()
        {
        }

        public override string JamTarget
        {
            get
            {
                return "WP8EditorExtensions";
            }
        }

        public override string TargetName
        {
            get
            {
                return "WP8";
            }
        }

        public override IBuildPostprocessor CreateBuildPostprocessor()
        {
            return new BuildPostprocessor();
        }

        public override void OnLoad()
        {
            // Initializes the WP8 ScriptingBackend player setting with the WinRT .NET backend
            // whenever the module loads.
            PlayerSettings.InitializePropertyEnum("ScriptingBackend", ScriptingImplementation.WinRTDotNET, BuildTargetGroup.WP8);
        }

        private WP8PluginImporterExtension pluginImporterExtension;
        private WP8BuildWindowExtension buildWindow;

        public override IPluginImporterExtension CreatePluginImporterExtension()
        {
            // Each extension is created on the first request and cached in its field, so later
            // calls on the same module return the same instance.
            return pluginImporterExtension ?? (pluginImporterExtension = new WP8PluginImporterExtension());
        }

        public override IBuildWindowExtension CreateBuildWindowExtension()
        {
            return buildWindow ?? (buildWindow = new WP8BuildWindowExtension());
        }
    }

    internal sealed class BuildPostprocessor : IBuildPostprocessor
    {
        public BuildPostprocessor()
        {
        }

        public void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            // Only the WP8 player target is accepted; any other target throws before anything is
            // built.
            if (args.target != BuildTarget.WP8Player)
                throw new ArgumentException("Invalid build target.", "target");

            string vsName = Utility.GetVsName();

            // Build Visual Studio project.
            bool isDebuggingEnabled = (args.options & BuildOptions.Development) != 0;

            // Development builds use the Release configuration and all other builds use Master,
            // always for ARM; Build returns the path of the .xap that MSBuild should produce.
            string xapPath = Build(FileUtil.NiceWinPath(args.installPath), vsName, isDebuggingEnabled ? "Release" : "Master", "ARM");

            // Deploy and run.
            Run(args.playerPackage, xapPath);
        }

        public void PostProcess(BuildPostProcessArgs args)
        {
            var postProcess = new PostProcessWP80(args);
            postProcess.Process();
        }

        public bool SupportsInstallInBuildFolder()
        {
            return true;
        }

        public string GetExtension(BuildTarget target, BuildOptions options)
        {
            return string.Empty;
        }

        public void PostProcessScriptsOnly(BuildPostProcessArgs args)
        {
            throw new System.NotSupportedException("Scripts Only build is not supported by this platform");
        }

        public bool SupportsScriptsOnlyBuild()
        {
            return false;
        }

        public string GetScriptLayoutFileFromBuild(BuildOptions options, string installPath, string fileName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Collects plugin files in a dictionary keyed by file name, ignoring case, so a later file
        /// with the same name replaces an earlier one. Top-level DLLs come first and DLLs anywhere
        /// under the WP8 subfolder come after, so the WP8 copy wins. For example, Plugins\Foo.dll
        /// and Plugins\WP8\Foo.dll yield only the WP8 copy, plus its .mdb and .pdb if they sit
        /// beside it. A missing folder yields an empty array, and structure is never retained.
        /// </summary>
        public string[] FindPluginFilesToCopy(string basePluginFolder, out bool shouldRetainStructure)
        {
            shouldRetainStructure = false;
            Dictionary<string, string> simplePluginPath = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            if (Directory.Exists(basePluginFolder))
            {
                List<string> files = new List<string>(Directory.GetFiles(basePluginFolder, "*.dll", SearchOption.TopDirectoryOnly));

                string wp8Folder = Path.Combine(basePluginFolder, "WP8");
                string[] wp8Files = null;
                if (Directory.Exists(wp8Folder))
                {
                    wp8Files = Directory.GetFiles(wp8Folder, "*.dll", SearchOption.AllDirectories);
                    files.AddRange(wp8Files);
                }

                foreach (var filePath in files)
                {
                    //collect debug symbols
                    string debugSymbolPath = Path.ChangeExtension(filePath, ".mdb");
                    string pdbSymbolPath = Path.ChangeExtension(filePath, ".pdb");

                    string dllFileName = Path.GetFileName(filePath);
                    string debugFileName = Path.GetFileName(debugSymbolPath);
                    string pdbFileName = Path.GetFileName(pdbSymbolPath);

                    // Debug/Release and platform could have different dependencies. 
                    // Use the latest to avoid possible conficts
                    if (simplePluginPath.Remove(dllFileName))
                    {
                        // When a DLL replaces an earlier one, the earlier DLL's symbol files are
                        // dropped too, so symbols never pair with the wrong DLL.
                        simplePluginPath.Remove(debugFileName);
                        simplePluginPath.Remove(pdbFileName);
                    }

                    simplePluginPath.Add(dllFileName, filePath);

                    if (File.Exists(debugSymbolPath))
                        simplePluginPath.Add(debugFileName, debugSymbolPath);
                    if (File.Exists(pdbSymbolPath))
                        simplePluginPath.Add(pdbFileName, pdbSymbolPath);
                }

                // Copy .winmd for C++/CX dlls
                if (wp8Files != null)
                {
                    // Only WP8 DLLs get their sibling .winmd added, and an entry already present
                    // under that name is kept.
                    foreach (var file in wp8Files)
                    {
                        var winMd = Path.ChangeExtension(file, ".winmd");
                        if (File.Exists(winMd))
                        {
                            // Also keep the .winmd file.
                            var winMdFileName = Path.GetFileName(winMd);

                            if (!simplePluginPath.ContainsKey(winMdFileName))
                            {
                                simplePluginPath.Add(winMdFileName, winMd);
                            }
                        }
                    }
                }
            }

            var result = new string[simplePluginPath.Values.Count];
            simplePluginPath.Values.CopyTo(result, 0);
            return result;
        }

        private static string Build(string installPath, string vsName, string configuration, string platform)
        {
            // Runs MSBuild from the framework folder that Utility reports, on the solution named
            // after vsName directly inside installPath.
            string msbuild = Path.Combine(Utility.GetFrameworkPath(), "MSBuild.exe");
            string args = string.Format("\"{0}\\{1}.sln\" /nologo /maxcpucount /p:Configuration={2} /p:Platform={3} /clp:Verbosity=minimal",
                installPath, vsName, configuration, platform);
            string result;
            int exitCode = Utility.RunAndWait(msbuild, args, out result);

            // A non-zero exit code aborts the launch and puts the captured output in the message.
            if (exitCode != 0)
            {
                throw new Exception("Failed to build Visual Studio project. Output:\n" + result);
            }

            // For example, vsName "Game", configuration "Master" and platform "ARM" give
            // installPath\Game\Bin\ARM\Master\Game_Master_ARM.xap.
            return Path.Combine(installPath, string.Format("{0}\\Bin\\{2}\\{1}\\{0}_{1}_{2}.xap", vsName, configuration, platform));
        }

        private static void Run(string playerPackage, string xap)
        {
            string wp8PlayerRunner = Path.Combine(playerPackage, @"Tools\WP8PlayerRunner.exe");
            string args = string.Format("\"{0}\"", xap);
            string result;
            int exitCode = Utility.RunAndWait(wp8PlayerRunner, args, out result);

            // Exit code 0 is success, 1 and 2 map to the no-device and pin-locked messages, and
            // any other code reports the runner's captured output.
            switch (exitCode)
            {
                case 0:
                    // OK
                    break;
                case 1:
                    throw new Exception("Deployment failed because no Windows Phone 8 device is connected.");
                case 2:
                    throw new Exception("Deployment failed because Windows Phone 8 device is pin locked.");

                default:
                    throw new Exception("Deployment failed. Output:\n" + result);
            }
        }
    }
}
