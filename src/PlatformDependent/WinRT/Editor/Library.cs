/*
 * Holds what the post-processor needs about one library: the file to reference, the files to ship
 * and the architecture tags it is built for. In Archs, a null, empty or "AnyCPU" tag means any
 * CPU, "Player" marks a library of the player itself, and any other value names a CPU, which
 * PostProcessWinRT turns into a subfolder of the staging area.
 */
using System.Collections.Generic;

internal sealed class Library
{
    public Library(string name, bool native, bool winMd, bool process, string directory, params string[] archs)
    {
        this.Name = name;
        this.Native = native;
        this.WinMd = winMd;
        this.Process = process;
        this.Directory = directory;
        this.Archs = new List<string>(archs);
    }

    public string Name { get; private set; }

    // A native library; with WinMd, a C++/CX component: its .winmd and its .dll.
    public bool Native { get; private set; }

    public bool WinMd { get; private set; }

    // Whether the reference rewriter and the assembly converter process it.
    public bool Process { get; set; }

    public string Directory { get; private set; }

    public List<string> Archs { get; private set; }

    public bool Player
    {
        get { return this.Archs.Exists(IsPlayerTag); }
    }

    public string Reference
    {
        get { return this.Name + (this.WinMd ? ".winmd" : ".dll"); }
    }

    public string ReferencePath
    {
        // With Directory Plugins\$(Platform), a managed library Foo gives
        // Plugins\$(Platform)\Foo.dll; with no Directory it gives just Foo.dll.
        get { return string.IsNullOrEmpty(this.Directory) ? this.Reference : this.Directory + @"\" + this.Reference; }
    }

    public IEnumerable<string> Files
    {
        get
        {
            yield return this.Reference;
            if (this.Native && this.WinMd)
            {
                yield return this.Name + ".dll";
            }
        }
    }

    public static bool IsAnyCpuTag(string arch)
    {
        return string.IsNullOrEmpty(arch) || arch == "AnyCPU";
    }

    public static bool IsPlayerTag(string arch)
    {
        return arch == "Player";
    }
}
