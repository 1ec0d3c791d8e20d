using System;
using System.IO;
using System.Xml;

internal class VsSolution
{
    private readonly VsProject project;

    public VsSolution(Guid guid, string name, string vsNamespace, bool sourceBuild, LibraryCollection libraries)
    {
        this.project = new VsProject(guid, name, vsNamespace, sourceBuild, libraries);
    }

    public VsProject Project
    {
        get { return this.project; }
    }

    public void Save(string directoryName)
    {
        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        // Save .sln.
        string solutionFileName = Path.Combine(directoryName, this.project.Name + ".sln");
        if (!File.Exists(solutionFileName))
        {
            this.SaveSolution(solutionFileName);
        }

        // Save .csproj.
        string intermediateDirectory = Path.Combine(directoryName, this.project.Name);
        if (!Directory.Exists(intermediateDirectory))
        {
            Directory.CreateDirectory(intermediateDirectory);
        }

        string projectFileName = Path.Combine(intermediateDirectory, this.project.Name + ".csproj");
        this.project.Save(projectFileName);
    }

    private void SaveSolution(string fileName)
    {
        using (var writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
        {
            // Format version, comments and project declaration.
            string projectGuid = this.project.GuidString;
            string wp8SupportGuid = null;

            writer.Write(@"
Microsoft Visual Studio Solution File, Format Version 12.00
# Visual Studio 2012" 
            + string.Format(@"
Project(""{{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}}"") = ""{0}"", ""{0}\{0}.csproj"", ""{1}""", this.project.Name, projectGuid)
            + @"
EndProject");

            if (project.SourceBuild)
            {
                try
                {
                    string wp8SupportProject = System.IO.Path.Combine(UnityEditor.EditorApplication.applicationContentsPath,
                       @"..\..\..\Projects\WP8\JamGen\_workspace.vs2010_\WP8Support.vcxproj");
                    wp8SupportGuid = GetProjectGuid(wp8SupportProject)
                        .ToString("B").ToUpperInvariant();
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("Failed to get WP8Support project GUID: " + ex.Message);
                    // Use empty guid if we cannot find WP8Support project
                    wp8SupportGuid = Guid.Empty.ToString("B").ToUpperInvariant();
                }

                writer.Write(string.Format(@"
Project(""{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}"") = ""WP8Support"", ""..\..\..\..\Projects\WP8\JamGen\_workspace.vs2010_\WP8Support.vcxproj"", ""{0}""", wp8SupportGuid)
                    + @"
EndProject");
            }

            // Global sections.
            writer.Write(@"
Global
	GlobalSection(SolutionConfigurationPlatforms) = preSolution
		Debug|ARM = Debug|ARM
		Debug|x86 = Debug|x86
		Master|ARM = Master|ARM
		Master|x86 = Master|x86
		Release|ARM = Release|ARM
		Release|x86 = Release|x86
	EndGlobalSection
	GlobalSection(ProjectConfigurationPlatforms) = postSolution
		" + projectGuid + @".Debug|ARM.ActiveCfg = Debug|ARM
		" + projectGuid + @".Debug|ARM.Build.0 = Debug|ARM
		" + projectGuid + @".Debug|ARM.Deploy.0 = Debug|ARM
		" + projectGuid + @".Debug|x86.ActiveCfg = Debug|x86
		" + projectGuid + @".Debug|x86.Build.0 = Debug|x86
		" + projectGuid + @".Debug|x86.Deploy.0 = Debug|x86
		" + projectGuid + @".Master|ARM.ActiveCfg = Master|ARM
		" + projectGuid + @".Master|ARM.Build.0 = Master|ARM
		" + projectGuid + @".Master|ARM.Deploy.0 = Master|ARM
		" + projectGuid + @".Master|x86.ActiveCfg = Master|x86
		" + projectGuid + @".Master|x86.Build.0 = Master|x86
		" + projectGuid + @".Master|x86.Deploy.0 = Master|x86
		" + projectGuid + @".Release|ARM.ActiveCfg = Release|ARM
		" + projectGuid + @".Release|ARM.Build.0 = Release|ARM
		" + projectGuid + @".Release|ARM.Deploy.0 = Release|ARM
		" + projectGuid + @".Release|x86.ActiveCfg = Release|x86
		" + projectGuid + @".Release|x86.Build.0 = Release|x86
		" + projectGuid + @".Release|x86.Deploy.0 = Release|x86");
	
    if (project.SourceBuild)
    {
        writer.Write(@"
		" + wp8SupportGuid + @".Debug|ARM.ActiveCfg = Debug|ARM
		" + wp8SupportGuid + @".Debug|ARM.Build.0 = Debug|ARM
		" + wp8SupportGuid + @".Debug|x86.ActiveCfg = Debug|Win32
		" + wp8SupportGuid + @".Debug|x86.Build.0 = Debug|Win32
		" + wp8SupportGuid + @".Master|ARM.ActiveCfg = Master|ARM
		" + wp8SupportGuid + @".Master|ARM.Build.0 = Master|ARM
		" + wp8SupportGuid + @".Master|x86.ActiveCfg = Master|Win32
		" + wp8SupportGuid + @".Master|x86.Build.0 = Master|Win32
		" + wp8SupportGuid + @".Release|ARM.ActiveCfg = Release|ARM
		" + wp8SupportGuid + @".Release|ARM.Build.0 = Release|ARM
		" + wp8SupportGuid + @".Release|x86.ActiveCfg = Release|Win32
		" + wp8SupportGuid + @".Release|x86.Build.0 = Release|Win32");
    }

    writer.Write(@"
	EndGlobalSection
	GlobalSection(SolutionProperties) = preSolution
		HideSolutionNode = FALSE
	EndGlobalSection
EndGlobal
");
        }
    }

    private static Guid GetProjectGuid(string fileName)
    {
        var doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(fileName);

        var msNamespace = new XmlNamespaceManager(doc.NameTable);
        msNamespace.AddNamespace("ns", VsProject.namespaceURI);

        string projectGuidText = doc.SelectSingleNode("/ns:Project/ns:PropertyGroup[@Label='Globals']/ns:ProjectGUID/text()", msNamespace).Value;
        
        return new Guid(projectGuidText);
    }
}
