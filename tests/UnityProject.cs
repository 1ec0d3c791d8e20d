using System;
using System.IO;
using System.Linq;
using UnityEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A small Unity project in a temporary folder, made as the README shows, with a build folder beside it.
internal sealed class UnityProject : IDisposable
{
    public UnityProject(string name = "Game")
    {
        this.Root = Directory.CreateTempSubdirectory("wp8-").FullName;
        this.Folder = Path.Combine(this.Root, name);
        this.Build = Path.Combine(this.Root, "Build");
        this.Write("Library/ScriptAssemblies/Assembly-CSharp.dll", "scripts");
        this.Write("Assets/Plugins/Helper.dll", "helper");
        this.Write("Assets/StreamingAssets/hello.txt", "hello");
    }

    public string Root { get; private set; }

    public string Folder { get; private set; }

    public string Build { get; private set; }

    public void Write(string path, string text)
    {
        string file = Path.Combine(this.Folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public string Built(string path)
    {
        return Path.Combine(this.Build, path);
    }

    public int Start(params string[] more)
    {
        return Program.Main(new[] { this.Folder, this.Build }.Concat(more).ToArray());
    }

    // The start's build, with a player package whose two tools run the given script.
    public void PostProcess(string toolScript)
    {
        Directory.SetCurrentDirectory(this.Folder);
        PlayerSettings.productName = Path.GetFileName(this.Folder);
        string stubPackage = Path.Combine(Program.FillRegistry(), "WP8Support");
        string package = Path.Combine(this.Root, "Package");
        Directory.CreateDirectory(Path.Combine(package, "Tools/rrw"));
        Directory.CreateSymbolicLink(Path.Combine(package, "Template"), Path.Combine(stubPackage, "Template"));
        Directory.CreateSymbolicLink(Path.Combine(package, "Players"), Path.Combine(stubPackage, "Players"));
        foreach (string tool in new[] { "Tools/rrw/rrw.exe", "Tools/AssemblyConverter.exe" })
        {
            // The copy keeps the stand-in's mode, so that it runs.
            File.Copy(Path.Combine(stubPackage, tool), Path.Combine(package, tool));
            File.WriteAllText(Path.Combine(package, tool), "#!/usr/bin/env bash\n" + toolScript + "\n");
        }

        Program.Build(Program.LoadModule().CreateBuildPostprocessor(), this.Build, package);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(this.Root, true);
    }
}
