using System;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEditor.Modules;
using UnityEditorInternal;
using Xunit;

// The rules and error paths that the build rests on.
public class RuleTests
{
    [Fact]
    public void APluginsWP8SettingsChooseItsCpuFoldersItsToolsAndItsPlaceholder()
    {
        using (var project = new UnityProject())
        {
            project.Write("Assets/Plugins/WP8/ARM/Native.dll", "arm");
            project.Write("Assets/Plugins/WP8/ARM/Native.dll.meta", "CPU: ARM");
            project.Write("Assets/Plugins/WP8/x86/Native.dll", "x86");
            project.Write("Assets/Plugins/WP8/x86/Native.dll.meta", "CPU: x86");
            project.Write("Assets/Plugins/Helper.dll.meta", "DontProcess: true");
            project.Write("Assets/Plugins/Fake.dll", "placeholder");
            project.Write("Assets/Plugins/WP8/Real.dll", "real");
            project.Write("Assets/Plugins/WP8/Real.dll.meta", "PlaceholderPath: Assets/Plugins/Fake.dll");
            project.Write("Assets/Plugins/WP8/Camera.dll", "native");
            project.Write("Assets/Plugins/WP8/Camera.winmd", "metadata");
            string log = Path.Combine(project.Root, "tools.log");

            project.PostProcess("echo \"$(basename \"$0\") $*\" >> '" + log + "'");

            string csproj = File.ReadAllText(project.Built("Game/Game.csproj"));
            Assert.Equal("arm", File.ReadAllText(project.Built("Game/Plugins/ARM/Native.dll")));
            Assert.Equal("x86", File.ReadAllText(project.Built("Game/Plugins/x86/Native.dll")));
            Assert.Equal(2, csproj.Split(@"<HintPath>Plugins\$(Platform)\Native.dll</HintPath>").Length);
            Assert.DoesNotContain("Fake", csproj);
            Assert.False(File.Exists(project.Built("Game/Fake.dll")));
            Assert.Contains("<HintPath>Camera.winmd</HintPath>", csproj);
            Assert.True(File.Exists(project.Built("Game/Camera.dll")));

            string tools = File.ReadAllText(log);
            Assert.DoesNotContain("Helper", tools);
            Assert.DoesNotContain("Camera", tools);
            Assert.Contains("rrw.exe --target=" + Path.Combine(project.Folder, "Temp/StagingArea/ARM/Native.dll"), tools);
            Assert.Contains("rrw.exe --target=" + Path.Combine(project.Folder, "Temp/StagingArea/x86/Native.dll"), tools);
            Assert.Contains("AssemblyConverter.exe -platform=wp80 " + Path.Combine(project.Folder, "Temp/StagingArea/Real.dll"), tools);
        }
    }

    [Fact]
    public void AToolThatFailsStopsTheBuildWithItsOutput()
    {
        using (var project = new UnityProject())
        {
            Exception error = Assert.Throws<Exception>(() => project.PostProcess("echo 'cannot resolve System.Net'; exit 1"));

            Assert.Equal("rrw.exe failed. Output:\ncannot resolve System.Net\n", error.Message);
        }
    }

    [Fact]
    public void WithoutTheSdksRegistryEntriesTheBuildStopsAndSaysWhatToInstall()
    {
        using (var project = new UnityProject())
        {
            Program.FillRegistry();
            RegistryUtil.SetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\Framework Reference Assemblies", null, null);
            foreach (string field in new[] { "_referenceAssembliesDirectory", "_platformAssemblyPath" })
            {
                typeof(PostProcessWP80).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }

            Directory.SetCurrentDirectory(project.Folder);
            IBuildPostprocessor postprocessor = Program.LoadModule().CreateBuildPostprocessor();
            Exception error = Assert.Throws<Exception>(() => Program.Build(postprocessor, project.Build, project.Root));

            Assert.EndsWith("Make sure Visual Studio 2012 or 2013 and Windows Phone SDK 8.0 is installed.", error.Message);
            Program.FillRegistry();
        }
    }

    [Fact]
    public void BuildAndRunReportsAFailedMSBuildWithItsOutput()
    {
        using (var project = new UnityProject())
        {
            Assert.Equal(0, project.Start());
            File.Delete(project.Built("Game/MainPage.xaml"));

            Exception error = Assert.Throws<Exception>(() => new UnityEditor.WP8.BuildPostprocessor().LaunchPlayer(new BuildLaunchPlayerArgs
            {
                target = BuildTarget.WP8Player,
                installPath = project.Build,
                playerPackage = project.Root
            }));

            Assert.StartsWith("Failed to build Visual Studio project. Output:\n", error.Message);
            Assert.Contains("MainPage.xaml", error.Message);
        }
    }

    [Fact]
    public void LibrariesAreFoundByNameWhateverItsCaseAndANameRegisteredTwiceThrows()
    {
        var libraries = new LibraryCollection();
        libraries.RegisterPlayerWinMd("UnityPlayer", @"..\Players\$(Platform)\$(Configuration)");

        Assert.Equal(@"..\Players\$(Platform)\$(Configuration)\UnityPlayer.winmd", libraries["unityplayer"].ReferencePath);
        Assert.Throws<ArgumentException>(() => libraries.RegisterManagedDll("UNITYPLAYER", false, null));
    }

    [Fact]
    public void TheProductNameMakesAFileNameAndANamespace()
    {
        PlayerSettings.productName = "3D: Space? Game";

        Assert.Equal("3D Space Game", Utility.GetVsName());
        Assert.Equal("_3D_Space_Game", Utility.GetVsNamespace());
    }
}
