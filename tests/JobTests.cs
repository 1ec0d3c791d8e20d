using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Modules;
using UnityEditor.WP8;
using Xunit;

// One test a job, through the plug-in as the start (the editor's part) joins it.
public class JobTests
{
    private static string Output(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }

    [Fact]
    public void TheEditorLoadsTheModuleAndItSetsTheScriptingBackend()
    {
        IPlatformSupportModule module = Program.LoadModule();

        Assert.IsType<TargetExtension>(module);
        Assert.Equal("WP8", module.TargetName);
        Assert.Equal(ScriptingImplementation.WinRTDotNET, PlayerSettings.GetPropertyEnum("ScriptingBackend", BuildTargetGroup.WP8));
    }

    [Fact]
    public void BuildSettingsDisableBuildingBelowWindows8AndWarnOfTheRemoval()
    {
        IBuildWindowExtension window = Program.LoadModule().CreateBuildWindowExtension();

        string shown = Output(window.ShowPlatformBuildOptions);

        Assert.Contains("You have to use Windows 8 or greater for this build.", shown);
        Assert.Contains("Warning: Support for Windows Phone 8.0 will be removed", shown);
        Assert.False(window.EnabledBuildButton());
        Assert.False(window.EnabledBuildAndRunButton());
        Assert.False(window.ShouldDrawScriptDebuggingCheckbox() || window.ShouldDrawProfilerCheckbox());
    }

    [Fact]
    public void ThePluginInspectorShowsTheThreeWP8SettingsFromTheMetaFileOrTheirDefaults()
    {
        using (var project = new UnityProject())
        {
            project.Write("Assets/Plugins/Helper.dll.meta", "CPU: ARM\nPlaceholderPath: Assets/Plugins/Fake.dll\n");
            Directory.SetCurrentDirectory(project.Folder);

            string shown = Output(() => Program.LoadModule().CreatePluginImporterExtension().OnPlatformSettingsGUI(PluginImporter.GetImporters(BuildTarget.WP8Player).Single()));

            Assert.Equal(new[] { "CPU: ARM [AnyCPU|ARM|x86]", "Don't process: False", "Placeholder: Assets/Plugins/Fake.dll" }, shown.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
    }

    [Fact]
    public void FindPluginFilesToCopyTakesTheWP8VersionOfAPluginWithItsSymbolsAndWinMd()
    {
        using (var project = new UnityProject())
        {
            project.Write("Assets/Plugins/Helper.pdb", "symbols");
            project.Write("Assets/Plugins/WP8/Helper.dll", "wp8 helper");
            project.Write("Assets/Plugins/WP8/Component/Native.dll", "native");
            project.Write("Assets/Plugins/WP8/Component/Native.winmd", "metadata");
            project.Write("Assets/Plugins/Editor/Tool.dll", "editor only");
            Directory.SetCurrentDirectory(project.Folder);
            bool shouldRetainStructure;

            string[] files = new BuildPostprocessor().FindPluginFilesToCopy("Assets/Plugins", out shouldRetainStructure);

            Assert.Equal(new[] { "Assets/Plugins/WP8/Component/Native.dll", "Assets/Plugins/WP8/Component/Native.winmd", "Assets/Plugins/WP8/Helper.dll" }, files.OrderBy(f => f));
            Assert.False(shouldRetainStructure);
        }
    }

    [Fact]
    public void PostProcessMakesTheVisualStudioSolutionAndASecondBuildCopiesOnlyWhatChanged()
    {
        using (var project = new UnityProject())
        {
            project.Write("Assets/StreamingAssets/level.txt", "level 1");

            Assert.Equal(0, project.Start());

            string csproj = File.ReadAllText(project.Built("Game/Game.csproj"));
            Assert.True(File.Exists(project.Built("Game.sln")));
            Assert.Contains("<HintPath>Assembly-CSharp.dll</HintPath>", csproj);
            Assert.Contains("<HintPath>Helper.dll</HintPath>", csproj);
            Assert.Contains(@"<HintPath>..\Players\$(Platform)\$(Configuration)\UnityPlayer.winmd</HintPath>", csproj);
            Assert.Equal("helper", File.ReadAllText(project.Built("Game/Helper.dll")));
            Assert.True(File.Exists(project.Built("Game/Assembly-CSharp.dll")));
            Assert.Equal("hello", File.ReadAllText(project.Built("Game/Data/StreamingAssets/hello.txt")));
            Assert.Contains("x:Class=\"Game.App\"", File.ReadAllText(project.Built("Game/App.xaml")));
            Assert.Contains("ProductID=\"{", File.ReadAllText(project.Built("Game/Properties/WMAppManifest.xml")));
            Assert.True(File.Exists(project.Built("Players/ARM/master/UnityPlayer.winmd")));

            // Alike in length and time, the copy stands; the changed asset is copied again.
            string built = project.Built("Game/Data/StreamingAssets/hello.txt");
            File.WriteAllText(built, "HELLO");
            File.SetLastWriteTimeUtc(built, File.GetLastWriteTimeUtc(Path.Combine(project.Folder, "Assets/StreamingAssets/hello.txt")));
            project.Write("Assets/StreamingAssets/level.txt", "level 2 of 2");

            Assert.Equal(0, project.Start());

            Assert.Equal("HELLO", File.ReadAllText(built));
            Assert.Equal("level 2 of 2", File.ReadAllText(project.Built("Game/Data/StreamingAssets/level.txt")));
        }
    }

    [Fact]
    public void BuildAndRunBuildsTheSolutionWithMSBuildAndDeploysTheXap()
    {
        using (var project = new UnityProject("My Game"))
        {
            Assert.Equal(0, project.Start("run"));
            Assert.True(File.Exists(project.Built("My Game/Bin/ARM/Master/My Game_Master_ARM.xap")));

            var args = new BuildLaunchPlayerArgs
            {
                target = BuildTarget.WP8Player,
                options = BuildOptions.Development,
                installPath = project.Build,
                playerPackage = Path.Combine(Program.FillRegistry(), "WP8Support")
            };
            new BuildPostprocessor().LaunchPlayer(args);
            Assert.True(File.Exists(project.Built("My Game/Bin/ARM/Release/My Game_Release_ARM.xap")));

            Environment.SetEnvironmentVariable("WP8_PHONE", "nodevice");
            try
            {
                Exception error = Assert.Throws<Exception>(() => new BuildPostprocessor().LaunchPlayer(args));
                Assert.Equal("Deployment failed because no Windows Phone 8 device is connected.", error.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WP8_PHONE", null);
            }
        }
    }
}
