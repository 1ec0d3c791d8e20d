/*
 * Turns a staged Unity build into a Visual Studio solution. Process checks that the platform SDK
 * is found, then registers the staged assemblies as libraries and applies each WP8 plugin's
 * settings to them. It then runs the reference rewriter on every processed library once for each
 * of its architectures, and the AssemblyConverter on the processed any-CPU ones. It copies the
 * player files from the package unless the editor is a source build, and lastly has the subclass
 * write the solution. Subclasses supply the SDK paths, rewriter mappings and converter platform;
 * Libraries is the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Modules;
using UnityEditor.WP8;
using UnityEditorInternal;

internal abstract class PostProcessWinRT
{
    protected PostProcessWinRT(BuildPostProcessArgs args, string playerPackage, string stagingArea)
    {
        // An explicit player package or staging area overrides the one in args; pass null to use
        // the args' values.
        this.PlayerPackage = playerPackage ?? args.playerPackage;
        this.StagingArea = stagingArea ?? args.stagingArea;
        this.InstallPath = args.installPath;
        this.CompanyName = args.companyName;
        this.ProductGUID = args.productGUID;
        // Read once here; when true, Process skips copying the package's Players folder.
        this.SourceBuild = Unsupported.IsSourceBuild();
        this.Libraries = new LibraryCollection();
    }

    protected string PlayerPackage { get; private set; }

    protected string StagingArea { get; private set; }

    protected string InstallPath { get; private set; }

    protected string CompanyName { get; private set; }

    protected Guid ProductGUID { get; private set; }

    protected bool SourceBuild { get; private set; }

    protected LibraryCollection Libraries { get; private set; }

    protected abstract string GetSDKNotFoundErrorMessage();

    protected abstract string GetReferenceAssembliesDirectory();

    /// <summary>
    /// Subclasses may give several framework folders; RunReferenceRewriter joins them with commas
    /// for --framework.
    /// </summary>
    protected virtual IEnumerable<string> GetReferenceAssembliesDirectories()
    {
        return new[] { this.GetReferenceAssembliesDirectory() };
    }

    protected abstract string GetPlatformAssemblyPath();

    protected abstract IEnumerable<string> GetAdditionalReferenceAssembliesDirectories();

    protected abstract string GetAlternativeReferenceRewritterMappings();

    protected abstract string GetAssemblyConverterPlatform();

    public abstract void CreateVisualStudioSolution();

    // The directory without a trailing back slash, or null where it holds no mscorlib.dll.
    protected static string GetReferenceAssembliesDirectory(string path)
    {
        // Trims every trailing back slash, so C:\Ref\\ gives C:\Ref.
        path = path.TrimEnd('\\');
        return File.Exists(Path.Combine(path, "mscorlib.dll")) ? path : null;
    }

    protected static string GetPlatformAssemblyPath(string sdk, string kits, string winmd)
    {
        // The folder comes from the SDK's registry key, or else from Program Files (x86) joined
        // with kits; the result is null when winmd is not in that folder.
        string folder = RegistryUtil.GetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\" + sdk, "InstallationFolder");
        if (string.IsNullOrEmpty(folder))
        {
            folder = Utility.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), kits);
        }

        string path = Utility.CombinePath(folder, winmd);
        return File.Exists(path) ? path : null;
    }

    public void Process()
    {
        // A null from either lookup stops the build before any staged file is moved.
        if (this.GetReferenceAssembliesDirectory() == null || this.GetPlatformAssemblyPath() == null)
        {
            throw new Exception("Failed to find the SDK's reference assemblies or platform assembly. " + this.GetSDKNotFoundErrorMessage());
        }

        // Order matters: the plugin settings act on the libraries that RegisterAssemblies made,
        // and the rewriter and converter read the Process flags and Archs that ApplyPluginSettings
        // sets.
        this.RegisterAssemblies();
        this.ApplyPluginSettings();
        this.RunReferenceRewriter();
        this.RunAssemblyConverter();

        if (!this.SourceBuild)
        {
            string players = Utility.CombinePath(this.PlayerPackage, "Players");
            foreach (string file in Directory.GetFiles(players, "*", SearchOption.AllDirectories))
            {
                string target = Utility.CombinePath(this.InstallPath, "Players", Path.GetRelativePath(players, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        this.CreateVisualStudioSolution();
    }

    // The assemblies staged in Data/Managed move to the staging area's root, where VsSolutionUtility takes them.
    private void RegisterAssemblies()
    {
        var files = new List<string>();
        foreach (string source in Directory.GetFiles(Utility.CombinePath(this.StagingArea, "Data/Managed")))
        {
            string file = Utility.CombinePath(this.StagingArea, Path.GetFileName(source));
            File.Move(source, file, true);
            files.Add(file);
        }

        foreach (string file in files)
        {
            // CreateLibrary checks the moved file, so a Foo.dll with a Foo.winmd beside it at the
            // root becomes one native WinMD. Whichever of the two comes second has the same name
            // and is skipped.
            Library library = CreateLibrary(file, null);
            if (library != null && this.Libraries[library.Name] == null)
            {
                // Staged assemblies start out as any-CPU; ApplyPluginSettings may replace them
                // with CPU-specific ones.
                library.Archs.Add("AnyCPU");
                this.Libraries.Add(library);
            }
        }
    }

    // A .dll is a managed library to process, a .winmd with its .dll beside it a native WinMD component (C++/CX),
    // a .winmd alone a managed WinMD.
    private static Library CreateLibrary(string file, string directory)
    {
        string extension = Path.GetExtension(file).ToLowerInvariant();
        if (extension != ".dll" && extension != ".winmd")
        {
            return null;
        }

        // Traced: Foo.dll alone gives a managed library to process. Foo.winmd alone gives a
        // managed WinMD that is not processed. Either file with the other beside it gives a native
        // WinMD that is not processed.
        bool winMd = File.Exists(Path.ChangeExtension(file, ".winmd"));
        bool native = winMd && File.Exists(Path.ChangeExtension(file, ".dll"));
        // Archs starts empty; each caller adds the tag.
        return new Library(Path.GetFileNameWithoutExtension(file), native, winMd, !winMd, directory);
    }

    private void ApplyPluginSettings()
    {
        foreach (PluginImporter importer in PluginImporter.GetImporters(BuildTarget.WP8Player))
        {
            // Names drop the folder and extension, so Plugins/x86/Foo.dll and Plugins/ARM/Foo.dll
            // both map to the library Foo.
            string name = Path.GetFileNameWithoutExtension(importer.assetPath);
            string placeholder = importer.GetPlatformData("WP8", Plugin.placeHolderPathTag);
            if (!string.IsNullOrEmpty(placeholder))
            {
                // Drops the library named after the placeholder's file, for example Foo for
                // Placeholders/Foo.dll; an unknown name does nothing.
                this.Libraries.Remove(Path.GetFileNameWithoutExtension(placeholder));
            }

            string cpu = importer.GetPlatformData("WP8", Plugin.cpuTag);
            // A null, empty or AnyCPU tag leaves the library as it was registered.
            if (!Library.IsAnyCpuTag(cpu))
            {
                // The plugin's .dll and .winmd are copied to StagingArea/<cpu>, the folder the
                // rewriter targets for that architecture.
                string directory = Utility.CombinePath(this.StagingArea, cpu);
                Directory.CreateDirectory(directory);
                foreach (string extension in new[] { ".dll", ".winmd" })
                {
                    string source = Path.ChangeExtension(importer.assetPath, extension);
                    if (File.Exists(source))
                    {
                        File.Copy(source, Path.Combine(directory, Path.GetFileName(source)), true);
                    }
                }

                Library library = this.Libraries[name];
                // A missing library, or one registered as any-CPU from the staged assemblies, is
                // replaced by one built from the plugin's asset path and referenced from
                // Plugins\$(Platform). A second CPU of the same name then only adds its tag, so
                // Foo ends up with Archs x86 and ARM.
                if (library == null || library.Archs.Exists(Library.IsAnyCpuTag))
                {
                    this.Libraries.Remove(name);
                    library = CreateLibrary(importer.assetPath, @"Plugins\$(Platform)");
                    this.Libraries.Add(library);
                }

                library.Archs.Add(cpu);
            }

            bool dontProcess;
            Library plugin = this.Libraries[name];
            // Only a value that parses as true clears Process; a missing or unparsable value
            // leaves it as it was.
            if (plugin != null && bool.TryParse(importer.GetPlatformData("WP8", Plugin.dontProcessPluginsTag), out dontProcess) && dontProcess)
            {
                plugin.Process = false;
            }
        }
    }

    private void RunReferenceRewriter()
    {
        string rrw = Utility.CombinePath(this.PlayerPackage, "Tools/rrw/rrw.exe");
        string framework = string.Join(",", this.GetReferenceAssembliesDirectories());
        string additional = string.Join(",", this.GetAdditionalReferenceAssembliesDirectories());
        string alt = this.GetAlternativeReferenceRewritterMappings();

        foreach (Library library in this.Libraries.Where(library => library.Process))
        {
            foreach (string arch in library.Archs)
            {
                // Any-CPU files sit at the staging root and others under their CPU folder, so Foo
                // with Archs x86 and ARM is rewritten twice: at StagingArea/x86/Foo.dll and at
                // StagingArea/ARM/Foo.dll.
                string target = Utility.CombinePath(this.StagingArea, Library.IsAnyCpuTag(arch) ? string.Empty : arch, library.Reference);
                string arguments = string.Format("--target=\"{0}\" --framework=\"{1}\" --platform=\"{2}\" --additionalreferences=\"{3}\"",
                    target, framework, this.GetPlatformAssemblyPath(), additional);
                if (!string.IsNullOrEmpty(alt))
                {
                    arguments += string.Format(" --alt=\"{0}\"", alt);
                }

                Run(rrw, arguments);
            }
        }
    }

    private void RunAssemblyConverter()
    {
        // Only processed libraries that have an any-CPU tag are converted, all in one run with
        // each path quoted; CPU-specific copies are left out.
        string[] assemblies = this.Libraries
            .Where(library => library.Process && library.Archs.Exists(Library.IsAnyCpuTag))
            .Select(library => "\"" + Utility.CombinePath(this.StagingArea, library.Reference) + "\"")
            .ToArray();
        if (assemblies.Length > 0)
        {
            Run(Utility.CombinePath(this.PlayerPackage, "Tools/AssemblyConverter.exe"), "-platform=" + this.GetAssemblyConverterPlatform() + " " + string.Join(" ", assemblies));
        }
    }

    private static void Run(string fileName, string arguments)
    {
        string output;
        // A nonzero exit code throws with the tool's output, which ends Process; Program.Main logs
        // the message.
        if (Utility.RunAndWait(fileName, arguments, out output) != 0)
        {
            throw new Exception(string.Format("{0} failed. Output:\n{1}", Path.GetFileName(fileName), output));
        }
    }
}
