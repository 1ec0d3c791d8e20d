/*
 * Lays out a generated project on disk: it copies the build's Data folder differentially, copies
 * library binaries by architecture, registers the player libraries, fills in template files, and
 * writes the solution. FileEnumerator walks a folder tree and hands each path, relative to its
 * base folder, to a Visitor; DataVisitor and TemplateVisitor turn those calls into copies under a
 * target folder. CreateSolution runs these steps in an order that matters: assemblies are copied
 * before player libraries are registered, and registration happens before the solution is built
 * from the same collection.
 */
using System;
using System.IO;
using UnityEditor;
using Path = System.IO.Path;

internal static class VsSolutionUtility
{
    /// <summary>
    /// A base visitor whose methods do nothing, so a subclass overrides only the callbacks it
    /// needs.
    /// </summary>
    private class Visitor
    {
        public Visitor()
        {
        }
        
        public virtual void VisitFolder(string path)
        {
        }

        public virtual void VisitFile(string path)
        {
        }
    }

    private class FileEnumerator
    {
        private readonly string baseFolder;

        public FileEnumerator(string baseFolder)
        {
            this.baseFolder = baseFolder;
        }

        public void Accept(Visitor visitor)
        {
            this.Accept(visitor, new DirectoryInfo(this.baseFolder));
        }

        /// <summary>
        /// Walks depth-first: each subfolder is reported and fully walked before the files of the
        /// current folder, so a folder is created before anything inside it is copied.
        /// </summary>
        private void Accept(Visitor visitor, DirectoryInfo root)
        {
			foreach (DirectoryInfo folder in root.GetDirectories())
			{
				// Paths passed on are relative, e.g. with baseFolder C:\out\Data,
				// C:\out\Data\a\b.txt becomes a\b.txt; this needs baseFolder to have no trailing
				// separator and to match the start of FullName.
				string path = folder.FullName.Substring(baseFolder.Length + 1);
				visitor.VisitFolder(path);
				Accept(visitor, folder);
			}

			foreach (FileInfo file in root.GetFiles())
			{
				string path = file.FullName.Substring(baseFolder.Length + 1);
				visitor.VisitFile(path);
			}
        }
    }

    private class TemplateVisitor : Visitor
    {
	    private readonly string templateFolder;

	    private readonly string targetFolder;

	    private readonly string package;

	    private readonly string name;

	    private readonly string company;

	    private readonly Guid guid;

	    private readonly string description;

		private readonly string ns;

		public TemplateVisitor(string templateFolder, string targetFolder, string vsNamespace, string package, string name, string company, Guid guid, string description)
        {
			this.templateFolder = templateFolder;
			this.targetFolder = targetFolder;
			this.package = package;
			// Name and company are cut to their first 50 characters, e.g. a 60-character company
			// keeps only characters 1 to 50.
			this.name = name.Length <= 50 ? name : name.Substring(0, 50);
	        this.company = company.Length <= 50 ? company : company.Substring(0, 50);
	        this.guid = guid;
			this.description = description;
			this.ns = vsNamespace;
        }

        public override void VisitFolder(string path)
        {
            string folder = Path.Combine(this.targetFolder, path);
			Directory.CreateDirectory(folder);
        }

        public override void VisitFile(string path)
        {
            string targetPath = Path.Combine(this.targetFolder, path);
			// Existing target files are left alone, so a regenerated project keeps any edits made
			// to template output.
			if (!File.Exists(targetPath))
            {
                string templatePath = Path.Combine(this.templateFolder, path);
                // Only .cs, .resx, .xaml and .xml files are treated as text with placeholders; the
                // match is case-sensitive, and every other file is copied unchanged.
                switch (Path.GetExtension(path))
                {
                    case ".cs":
                    case ".resx":
                    case ".xaml":
                    case ".xml":
                        this.CopyTemplate(templatePath, targetPath);
                        break;
                    default:
                        File.Copy(templatePath, targetPath);
                        break;
                }                
            }
        }

        private void CopyTemplate(string templatePath, string targetPath)
        {
			string content = File.ReadAllText(templatePath);
            // Each placeholder token is replaced in turn; the GUID uses the same braced upper-case
            // form as VsProject.GuidString.
            string filtered = content.Replace("UNITY_TEMPLATE_NS", this.ns)
                                     .Replace("UNITY_TEMPLATE_PACKAGE", this.package)
                                     .Replace("UNITY_TEMPLATE_NAME", this.name)
                                     .Replace("UNITY_TEMPLATE_COMPANY", this.company)
                                     .Replace("UNITY_TEMPLATE_GUID", this.guid.ToString("B").ToUpper())
                                     .Replace("UNITY_TEMPLATE_DESCRIPTION", this.description);
            File.WriteAllText(targetPath, filtered);
		}
    }

    private class DataVisitor : Visitor
    {
        private readonly string sourceFolder;

        private readonly string targetFolder;

        public DataVisitor(string sourceFolder, string targetFolder)
        {
            this.sourceFolder = sourceFolder;
            this.targetFolder = targetFolder;
        }

        public override void VisitFolder(string path)
        {
            string folder = Path.Combine(this.targetFolder, path);
            Directory.CreateDirectory(folder);
        }

        public override void VisitFile(string path)
        {
            string targetPath = Path.Combine(this.targetFolder, path);
            string sourcePath = Path.Combine(this.sourceFolder, path);
            
            // A file is copied when missing, or when its size or last write time differs from the
            // source; otherwise the existing copy is kept.
            bool copy = !File.Exists(targetPath);
            if (!copy)
            {
                FileInfo targetInfo = new FileInfo(targetPath);
                FileInfo sourceInfo = new FileInfo(sourcePath);
                copy = (targetInfo.Length != sourceInfo.Length) || (targetInfo.LastWriteTime != sourceInfo.LastWriteTime);
            }

            if (copy)
            {
                // Overwrite is enabled because the target may already exist with different
                // contents.
                File.Copy(sourcePath, targetPath, true);
            }
        }
    }

    public static void CreateSolution(string packageFolder, string sourceFolder, string targetFolder,
                                      string vsName, string package, string vsNamespace,
                                      string company, Guid guid, string description, bool sourceBuild,
                                      LibraryCollection libraries)
    {
        packageFolder = FileUtil.NiceWinPath(packageFolder);
        sourceFolder = Path.GetFullPath(FileUtil.NiceWinPath(sourceFolder));
        targetFolder = FileUtil.NiceWinPath(targetFolder);

        // The project lives in a subfolder named after vsName, while the solution is saved to
        // targetFolder itself.
        string vsFolder = Path.Combine(targetFolder, vsName);
		
		/// Copy Data folder. This process is differential copying, Files already copied are not copied again.
        {
            string sourceData = Path.Combine(sourceFolder, "Data");
            string targetData = Path.Combine(vsFolder, "Data");
            VsSolutionUtility.DataVisitor visitor = new VsSolutionUtility.DataVisitor(sourceData, targetData);
            new VsSolutionUtility.FileEnumerator(sourceData).Accept(visitor);
        }

        VsSolutionUtility.CopyAssemblies(sourceFolder, vsFolder, libraries);

        // Source builds reach the player binaries from three levels higher up; the $(Platform) and
        // $(Configuration) placeholders are left in for MSBuild to expand.
        string playersRelativeBasePath = sourceBuild ? @"..\..\..\Players\$(Platform)\$(Configuration)" : @"..\Players\$(Platform)\$(Configuration)";
		foreach (string name in new string[] { "BridgeInterface", "UnityPlayer" })
        {
			libraries.RegisterPlayerWinMd(name, playersRelativeBasePath);
		}
		libraries.RegisterManagedDll("WinRTBridge", false, playersRelativeBasePath);
		/// Put files into the folder defined by the template
		string templateFolder = Path.Combine(packageFolder, @"Template");
        VsSolutionUtility.TemplateVisitor templateVisitor = new VsSolutionUtility.TemplateVisitor(templateFolder, vsFolder, vsNamespace, package, vsNamespace, company, guid, description);
        new VsSolutionUtility.FileEnumerator(templateFolder).Accept(templateVisitor);

        VsSolution solution = new VsSolution(guid, vsName, vsNamespace, sourceBuild, libraries);
        solution.Save(targetFolder);
    }

    private static void CopyFile(string sourceFile, string destinationFolder)
    {
	    string name = Path.GetFileName(sourceFile);
		string targetPath = Path.Combine(destinationFolder, name);
		File.Copy(sourceFile, targetPath, true);
    }

    private static void CopyAssemblies(string sourceFolder, string targetFolder, LibraryCollection libraries)
    {
	    // Architecture-specific files go to Plugins\<arch> and any-CPU files to the project folder
	    // root, e.g. arch ARM reads sourceFolder\ARM and writes vsFolder\Plugins\ARM.
	    string baseFolder = Path.Combine(targetFolder, "Plugins");
		foreach (Library library in libraries)
		{
	        foreach (string arch in library.Archs)
	        {
                string sourcePath = sourceFolder;
                string destinationPath = targetFolder;
                if (!Library.IsAnyCpuTag(arch))
                {
                    sourcePath = Path.Combine(sourceFolder, arch);
                    destinationPath = Path.Combine(baseFolder, arch);
                    if (!Directory.Exists(destinationPath))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                }
                else if (Library.IsPlayerTag(arch))
                {
                    throw new Exception("Implementation error: Player libraries must be added later.");
                }

                foreach (string file in library.Files)
                {
                    // Only the file name of each entry is kept, so every file is looked up
                    // directly in sourcePath.
                    CopyFile(Path.Combine(sourcePath, Path.GetFileName(file)), destinationPath);
                }

                // A .pdb beside the reference is copied when present, e.g. Foo.dll looks for
                // Foo.pdb in the same source folder.
                string pdbFile = Path.Combine(sourcePath, Path.ChangeExtension(library.Reference, ".pdb"));
                if (File.Exists(pdbFile))
                {
                    CopyFile(pdbFile, destinationPath);
                }
		    }
		}
    }
}
