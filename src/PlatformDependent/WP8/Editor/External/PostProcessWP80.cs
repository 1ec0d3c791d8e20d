/*
 * Adapts the WinRT post-processing for Windows Phone 8.0 by telling the base class where the SDK
 * reference assemblies, the extra library folder and the platform metadata live. It also names the
 * staged architectures and the converter platform, then generates the Visual Studio solution.
 * Directory lookups read the 32-bit registry view first and fall back to fixed Program Files (x86)
 * paths. Results are cached in static fields, so each is resolved once and then shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor.Modules;
using UnityEditorInternal;

internal class PostProcessWP80 : PostProcessWinRT
{
    private static string _referenceAssembliesDirectory;
    private static string _assemblyExDirectory;
    private static string _platformAssemblyPath;

    public static readonly string[] SupportedArchs = new[]
        {
            "ARM", "x86"
        };

    public PostProcessWP80(BuildPostProcessArgs args)
        : base(args, null, null)
    {
    }

    protected override string GetSDKNotFoundErrorMessage()
    {
        return "Make sure Visual Studio 2012 or 2013 and Windows Phone SDK 8.0 is installed.";
    }

    protected override string GetReferenceAssembliesDirectory()
    {
        if (_referenceAssembliesDirectory == null)
        {
            // The registry path, or the default path when the registry value is empty, goes to the
            // overload taking a string, and that overload's result is what gets cached.
            string refAssemblies = RegistryUtil.GetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\Framework Reference Assemblies", null);
            if (string.IsNullOrEmpty(refAssemblies))
            {
                // Try default
                string programFilesX86 = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                refAssemblies = Path.Combine(programFilesX86, @"Reference Assemblies\Microsoft\Framework\WindowsPhone\v8.0");
            }

            _referenceAssembliesDirectory = GetReferenceAssembliesDirectory(refAssemblies);
        }

        return _referenceAssembliesDirectory;
    }

    protected override IEnumerable<string> GetReferenceAssembliesDirectories()
    {
        // Expand reference assemblies path
        List<string> refAssemblies = base.GetReferenceAssembliesDirectories().ToList();

        // The SDK library folder is added only when it exists, because GetAssemblyExDirectory
        // returns an empty string otherwise.
        string wpsdkAssemblyExDir = GetAssemblyExDirectory();
        if (!string.IsNullOrEmpty(wpsdkAssemblyExDir))
            refAssemblies.Add(wpsdkAssemblyExDir);

        // Also search for player files
        string wp8PlayerPath = Utility.CombinePath(PlayerPackage, "Players/ARM/release");
        // The ARM release player folder is preferred; if it is missing, the debug folder is added
        // without checking that it exists.
        if (!Directory.Exists(wp8PlayerPath))
            wp8PlayerPath = Utility.CombinePath(PlayerPackage, "Players/ARM/debug");

        refAssemblies.Add(wp8PlayerPath);

        return refAssemblies;
    }

    private static string GetAssemblyExDirectory()
    {
        if (_assemblyExDirectory == null)
        {
            string assemblyExDir = RegistryUtil.GetRegistryStringValue32(@"SOFTWARE\Microsoft\Microsoft SDKs\WindowsPhone\v8.0\AssemblyFoldersEx\Windows Phone", null);
            if (string.IsNullOrEmpty(assemblyExDir))
            {
                // Windows Phone SDK 8.0 is still a 32-bit installer. Therefore it will be always installed in Program Files (x86)
                string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                assemblyExDir = Path.Combine(programFilesX86, @"Microsoft SDKs\Windows Phone\v8.0\Libraries");
            }

            // A trailing backslash on the registry value is stripped, so "...\Libraries\" becomes
            // "...\Libraries".
            if (assemblyExDir.EndsWith(@"\", StringComparison.InvariantCulture))
            {
                assemblyExDir = assemblyExDir.Substring(0, assemblyExDir.Length - 1);
            }

            // Caching an empty string rather than null records that the folder was looked up and
            // not found, so the registry is not read again.
            _assemblyExDirectory = (System.IO.Directory.Exists(assemblyExDir)) ? assemblyExDir : string.Empty;
        }

        return _assemblyExDirectory;
    }

    protected override string GetPlatformAssemblyPath()
    {
        if (_platformAssemblyPath == null)
        {
            _platformAssemblyPath = GetPlatformAssemblyPath(@"WindowsPhone\v8.0", @"Windows Phone Kits\8.0", @"Windows MetaData\Windows.winmd");
        }

        return _platformAssemblyPath;
    }

    protected override IEnumerable<string> GetAdditionalReferenceAssembliesDirectories()
    {
        // Yields one staging subfolder for each entry of SupportedArchs, in order:
        // StagingArea/ARM, then StagingArea/x86.
        foreach (var arch in SupportedArchs)
        {
            yield return Utility.CombinePath(StagingArea, arch);
        }
    }

    protected override string GetAlternativeReferenceRewritterMappings()
    {
        return @"System.Net;System.Net.Sockets,System.Net;System.Xml.Serialization;System.ComponentModel,System.Windows;System.Threading,mscorlib";
    }

    protected override string GetAssemblyConverterPlatform()
    {
        return "wp80";
    }

    public override void CreateVisualStudioSolution()
    {
        // Names come from Utility using the non-legacy package name style; the solution is written
        // into InstallPath from the player package, the staging area and the collected libraries.
        var packageName = Utility.GetPackageName(oldDotNetPackageStyle: false);
        var vsName = Utility.GetVsName();
        var vsNamespace = Utility.GetVsNamespace();

        VsSolutionUtility.CreateSolution(PlayerPackage, StagingArea, InstallPath, vsName, packageName, vsNamespace, CompanyName, ProductGUID, description: null, sourceBuild: SourceBuild, libraries: Libraries);
    }
}
