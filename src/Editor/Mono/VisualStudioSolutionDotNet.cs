/*
 * Builds an MSBuild project file and its companion .user file for a WindowsPhone v8.0 app, writing
 * each one only if it is not already on disk. Save creates a fresh XmlDocument in the shared
 * document field, builds the whole element tree through GetProjectElement and its helpers, saves
 * it, and clears the field again; SaveUser does the same for the user file. Every element is
 * created through the GetElement overloads, so those helpers work only while one of these saves
 * has the document set. Library references and native content come from the LibraryCollection
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

internal class VsProject
{
	/// <summary>
	/// Every element is created in this namespace, so the saved Project element carries it as the
	/// default xmlns and child elements need no prefix.
	/// </summary>
	internal const string namespaceURI = @"http://schemas.microsoft.com/developer/msbuild/2003";

	/// <summary>
	/// Enumerated by GetContent and GetReferences while the project tree is built, so its contents
	/// at Save time decide which libraries appear.
	/// </summary>
	private readonly LibraryCollection libraries;

	/// <summary>
	/// Set only for the span of Save or SaveUser and reset to null afterwards; all GetElement and
	/// GetAttribute helpers create nodes through it, so they can only be called while a save is in
	/// progress.
	/// </summary>
	private XmlDocument document;

	public VsProject(Guid guid, string name, string vsNamespace, bool sourceBuild, LibraryCollection libraries)
	{
		this.Guid = guid;
		this.Name = name;
		this.Namespace = vsNamespace;
		this.SourceBuild = sourceBuild;
		this.libraries = libraries;
	}

	public Guid Guid { get; set; }

	public string GuidString
	{
		get
		{
			// Format "B" wraps the hyphenated hex digits in braces, and the result is upper-cased,
			// e.g. {0F8FAD5B-D9CB-469F-A165-70867728950E}.
			return this.Guid.ToString("B").ToUpperInvariant();
		}
	}

	public string Name { get; set; }

	public string Namespace { get; set; }

	public bool SourceBuild { get; set; }

	/// <summary>
	/// An existing project file is left untouched, so edits made to it survive regeneration; the
	/// .user file is handled separately, e.g. Game.csproj leads to Game.csproj.user, and is also
	/// created only if missing.
	/// </summary>
	public void Save(string fileName)
	{
		if (!File.Exists(fileName))
		{
			this.document = new XmlDocument();
			// The declaration is appended before the root element so that it is the first node of
			// the document.
			this.document.AppendChild(this.document.CreateXmlDeclaration("1.0", "utf-8", null));
			this.document.AppendChild(this.GetProjectElement());
			this.document.Save(fileName);
			// Dropping the document ends the window in which the element helpers may be used.
			this.document = null;
		}
		this.SaveUser(fileName + @".user");
	}

	/// <summary>
	/// Each overload creates its element in namespaceURI on the current document; this one yields
	/// an empty element such as ProjectExtensions.
	/// </summary>
	private XmlElement GetElement(string name)
	{
		return this.document.CreateElement(name, VsProject.namespaceURI);
	}

	/// <summary>
	/// The value becomes a single text node, which the XML writer escapes as needed.
	/// </summary>
	private XmlElement GetElement(string name, string value)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		element.AppendChild(this.document.CreateTextNode(value));
		return element;
	}

	/// <summary>
	/// Children are appended in array order, so the argument order is the order in the file; an
	/// empty array gives an empty element.
	/// </summary>
	private XmlElement GetElement(string name, params XmlElement[] nodes)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		foreach (XmlElement node in nodes)
		{
			element.AppendChild(node);
		}
		return element;
	}

	/// <summary>
	/// Used for items that carry only an Include or Project attribute, such as Content or Import.
	/// </summary>
	private XmlElement GetElement(string name, XmlAttribute attribute)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		element.Attributes.Append(attribute);
		return element;
	}

	private XmlElement GetElement(string name, XmlAttribute attribute, string value)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		element.Attributes.Append(attribute);
		element.AppendChild(this.document.CreateTextNode(value));
		return element;
	}

	private XmlElement GetElement(string name, XmlAttribute attribute, XmlElement node)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		element.Attributes.Append(attribute);
		element.AppendChild(node);
		return element;
	}

	/// <summary>
	/// Used for Condition-guarded groups and items with several metadata children; a call with
	/// exactly one child element binds to the single-node overload instead, with the same result.
	/// </summary>
	private XmlElement GetElement(string name, XmlAttribute attribute, params XmlElement[] nodes)
	{
		XmlElement element = this.document.CreateElement(name, VsProject.namespaceURI);
		element.Attributes.Append(attribute);
		foreach (XmlElement node in nodes)
		{
			element.AppendChild(node);
		}
		return element;
	}

	/// <summary>
	/// The attribute gets no namespace, unlike the elements, so it is written without a prefix.
	/// </summary>
	private XmlAttribute GetAttribute(string name, string value)
	{
		XmlAttribute attribute = this.document.CreateAttribute(name);
		attribute.Value = value;
		return attribute;
	}
    
    private XmlElement GetProjectElement()
    {
		// Children are appended in a fixed order: the unconditional property group first, then one
		// guarded group per configuration and platform, then item groups, and the two Import
		// elements last, after the TargetFrameworkIdentifier and TargetFrameworkVersion properties
		// their paths use have been defined.
		XmlElement e = this.GetElement("Project");
        e.Attributes.Append(this.GetAttribute("ToolsVersion", "4.0"));
		e.Attributes.Append(this.GetAttribute("DefaultTargets", "Build"));
        e.AppendChild(this.GetDefaultPropertyGroup());
		// Three configurations times two platforms gives six groups; Master and ARM are also the
		// defaults chosen in GetDefaultPropertyGroup.
		e.AppendChild(this.GetPropertyGroup("Debug", "ARM"));
		e.AppendChild(this.GetPropertyGroup("Master", "ARM"));
		e.AppendChild(this.GetPropertyGroup("Release", "ARM"));
		e.AppendChild(this.GetPropertyGroup("Debug", "x86"));
		e.AppendChild(this.GetPropertyGroup("Master", "x86"));
		e.AppendChild(this.GetPropertyGroup("Release", "x86"));
		e.AppendChild(this.GetCompileItemGroup());
		e.AppendChild(this.GetXamlItemGroup());
		e.AppendChild(this.GetManifestItemGroup());

		// GetContent and GetReferences are iterators, so their elements are built here during
		// enumeration, while the document is still set.
		foreach (XmlElement itemGroup in this.GetContent())
		{
			e.AppendChild(itemGroup);
		}

		foreach (XmlElement reference in this.GetReferences())
		{
			e.AppendChild(reference);
		}

		e.AppendChild(this.GetResourcesItemGroup());

		e.AppendChild(this.GetElement("Import", this.GetAttribute("Project", @"$(MSBuildExtensionsPath)\Microsoft\$(TargetFrameworkIdentifier)\$(TargetFrameworkVersion)\Microsoft.$(TargetFrameworkIdentifier).$(TargetFrameworkVersion).Overrides.targets")));
		e.AppendChild(this.GetElement("Import", this.GetAttribute("Project", @"$(MSBuildExtensionsPath)\Microsoft\$(TargetFrameworkIdentifier)\$(TargetFrameworkVersion)\Microsoft.$(TargetFrameworkIdentifier).CSharp.targets")));

		e.AppendChild(this.GetElement("ProjectExtensions"));

		return e;
    }
    
	private XmlElement GetDefaultPropertyGroup()
    {
        XmlElement e = this.GetElement("PropertyGroup");
        
        // The Conditions make Master and ARM defaults that apply only when no Configuration or
        // Platform is supplied, so a bare build runs as Master|ARM and matches that guarded group.
        e.AppendChild(this.GetElement("Configuration", this.GetAttribute("Condition", " '$(Configuration)' == '' "), "Master"));
        e.AppendChild(this.GetElement("Platform", this.GetAttribute("Condition", " '$(Platform)' == '' "), "ARM"));
        e.AppendChild(this.GetElement("ProductVersion", "10.0.20506"));
        e.AppendChild(this.GetElement("SchemaVersion", "2.0"));
        e.AppendChild(this.GetElement("ProjectGuid", this.GuidString));
        e.AppendChild(this.GetElement("ProjectTypeGuids", @"{C089C8C0-30E0-4E22-80C0-CE093F111A43};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}"));
        e.AppendChild(this.GetElement("OutputType", "Library"));
        e.AppendChild(this.GetElement("AppDesignerFolder", @"Properties"));
		e.AppendChild(this.GetElement("RootNamespace", this.Namespace));
        e.AppendChild(this.GetElement("AssemblyName", this.Name));
        e.AppendChild(this.GetElement("TargetFrameworkIdentifier", "WindowsPhone"));
        e.AppendChild(this.GetElement("TargetFrameworkVersion", "v8.0"));
		e.AppendChild(this.GetElement("SilverlightVersion", "$(TargetFrameworkVersion)"));
        e.AppendChild(this.GetElement("SilverlightApplication", "true"));
        e.AppendChild(this.GetElement("SupportedCultures"));
        e.AppendChild(this.GetElement("XapOutputs", "true"));
		e.AppendChild(this.GetElement("GenerateSilverlightManifest", "true"));
        // The placeholders are expanded at build time, so a project named Game built as
        // Release|x86 produces Game_Release_x86.xap.
        e.AppendChild(this.GetElement("XapFilename", string.Format("{0}_$(Configuration)_$(Platform).xap", this.Name)));
        e.AppendChild(this.GetElement("SilverlightManifestTemplate", @"Properties\AppManifest.xml"));
        // The entry point is the App class in the root namespace, e.g. namespace Game gives
        // Game.App.
        e.AppendChild(this.GetElement("SilverlightAppEntry", string.Format("{0}.App", this.Namespace)));
        e.AppendChild(this.GetElement("ValidateXaml", "true"));
        e.AppendChild(this.GetElement("MinimumVisualStudioVersion", "11.0"));
        e.AppendChild(this.GetElement("ThrowErrorsInValidation", "true"));
		e.AppendChild(this.GetElement("UnityDevelopmentPlayer", "true"));

        return e;
    }
    
    private XmlElement GetPropertyGroup(string configuration, string platform)
    {
        // The Condition selects this group for one pair, e.g. ("Debug", "ARM") gives "
        // '$(Configuration)|$(Platform)' == 'Debug|ARM' ".
        XmlElement e = this.GetElement("PropertyGroup", this.GetAttribute("Condition", string.Format(" '$(Configuration)|$(Platform)' == '{0}|{1}' ", configuration, platform)));
        // Only the exact string Debug counts as a debug configuration; Master and Release both get
        // optimized pdbonly settings.
        bool debug = configuration == "Debug";
        
        if (debug)
        {
            e.AppendChild(this.GetElement("DebugSymbols", "true"));
        }
        
        e.AppendChild(this.GetElement("DebugType", debug ? "full" : "pdbonly"));
        e.AppendChild(this.GetElement("Optimize", debug ? "false" : "true"));
        // The output folder is platform first, then configuration, e.g. Bin\x86\Release.
        e.AppendChild(this.GetElement("OutputPath", string.Format(@"Bin\{0}\{1}", platform, configuration)));
        // Debug prepends DEBUG;, giving "DEBUG;TRACE;SILVERLIGHT;WINDOWS_PHONE", while Master and
        // Release get the list without it.
        e.AppendChild(this.GetElement("DefineConstants", string.Format("{0}TRACE;SILVERLIGHT;WINDOWS_PHONE", debug ? "DEBUG;" : string.Empty)));
        e.AppendChild(this.GetElement("NoStdLib", "true"));
        e.AppendChild(this.GetElement("NoConfig", "true"));
        e.AppendChild(this.GetElement("ErrorReport", "prompt"));
        e.AppendChild(this.GetElement("WarningLevel", "4"));
                                 
        return e;
    }
    
    private XmlElement GetCompileItemGroup()
    {
		XmlElement itemGroup = this.GetElement("ItemGroup");

        // DependentUpon ties each code-behind file to its XAML file so the two are grouped
        // together in the project.
        itemGroup.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"App.xaml.cs"), this.GetElement("DependentUpon", "App.xaml")));
		itemGroup.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"LocalizedStrings.cs")));
        itemGroup.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"MainPage.xaml.cs"), this.GetElement("DependentUpon", "MainPage.xaml")));
        itemGroup.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"Properties\AssemblyInfo.cs")));
        // The designer file is marked AutoGen and DesignTime and tied to AppResources.resx, which
        // GetResourcesItemGroup registers with the generator that names this file as its output.
        itemGroup.AppendChild(this.GetElement("Compile", this.GetAttribute("Include", @"Resources\AppResources.Designer.cs"),
                                                         this.GetElement("AutoGen", "True"),
                                                         this.GetElement("DesignTime", "True"),
                                                         this.GetElement("DependentUpon", "AppResources.resx")));

		return itemGroup;
    }
    
    private XmlElement GetXamlItemGroup()
    {
		XmlElement itemGroup = this.GetElement("ItemGroup");

		// Both XAML items use the MSBuild:Compile generator; App.xaml is the ApplicationDefinition
		// and MainPage.xaml an ordinary Page.
		itemGroup.AppendChild(this.GetElement("ApplicationDefinition", this.GetAttribute("Include", @"App.xaml"),
																		 this.GetElement("SubType", "Designer"),
                                                                         this.GetElement("Generator", "MSBuild:Compile")));
		itemGroup.AppendChild(this.GetElement("Page", this.GetAttribute("Include", @"MainPage.xaml"),
													  this.GetElement("SubType", "Designer"),
													  this.GetElement("Generator", "MSBuild:Compile")));

		return itemGroup;
    }
    
    private XmlElement GetManifestItemGroup()
    {
		// Manifests are listed as None items, so they belong to the project without being
		// compiled.
		XmlElement itemGroup = this.GetElement("ItemGroup");

		itemGroup.AppendChild(this.GetElement("None", this.GetAttribute("Include", @"Properties\AppManifest.xml")));
        itemGroup.AppendChild(this.GetElement("None", this.GetAttribute("Include", @"Properties\WMAppManifest.xml"),
                                                       this.GetElement("SubType", "Designer")));

		return itemGroup;
    }
    
    private IEnumerable<XmlElement> GetContent()
    {
        // Fixed assets come first, then one entry per native library that is not a player library,
        // all collected into a single ItemGroup.
        List<XmlElement> contentElements = new List<XmlElement>();

        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"SplashScreenImage.jpg")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\AlignmentGrid.png")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\ApplicationIcon.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileLarge.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileMedium.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\FlipCycleTileSmall.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\IconicTileMediumLarge.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
        contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", @"Assets\Tiles\IconicTileSmall.png"), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));

		foreach (Library library in this.libraries)
		{
			// A native library outside the player set ships as content copied next to the output;
			// since GetReferences skips native libraries that are not WinMD, a native non-WinMD
			// library is listed only here.
			if (library.Native && !library.Player)
			{
                contentElements.Add(this.GetElement("Content", this.GetAttribute("Include", library.ReferencePath), this.GetElement("CopyToOutputDirectory", "PreserveNewest")));
			}
		}

		XmlElement itemGroup = this.GetElement("ItemGroup", contentElements.ToArray());
		// Yielded before the Choose element is built, so the plain ItemGroup precedes it in the
		// project.
		yield return itemGroup;

		XmlElement choose = this.GetElement("Choose");
		// Debug and Release include everything under Data; any other configuration, Master
		// included, falls to Otherwise and gets the same wildcard with
		// Data\PlayerConnectionConfigFile excluded.
		XmlNode when = choose.AppendChild(this.GetElement("When", this.GetAttribute("Condition", " '$(Configuration)' == 'Debug' Or '$(Configuration)' == 'Release' ")));
		when.AppendChild(this.GetElement("ItemGroup", this.GetElement("Content", this.GetAttribute("Include", @"Data\**"), this.GetElement("CopyToOutputDirectory", "PreserveNewest"))));
		XmlElement dataContent = this.GetElement("Content", this.GetAttribute("Include", @"Data\**"), this.GetElement("CopyToOutputDirectory", "PreserveNewest"));
		dataContent.Attributes.Append(this.GetAttribute("Exclude", @"Data\PlayerConnectionConfigFile"));
        choose.AppendChild(this.GetElement("Otherwise", this.GetElement("ItemGroup", dataContent)));

		yield return choose;
    }

    private IEnumerable<XmlElement> GetReferences()
    {
        // Each reference goes to one of three groups: defaultItemGroup applies to every
        // configuration, while developmentItemGroup and masterItemGroup are placed in a Choose so
        // that Debug/Release and all other configurations see different hint paths.
        XmlElement defaultItemGroup = this.GetElement("ItemGroup");

        XmlElement developmentItemGroup = this.GetElement("ItemGroup");
        XmlElement masterItemGroup = this.GetElement("ItemGroup");

        foreach (Library library in this.libraries)
        {
            // Native libraries are referenced only when they are WinMD; the others are left to
            // GetContent.
            if (library.Native && !library.WinMd)
            {
                continue;
            }

            string path = library.ReferencePath;
            // Outside a source build a path with $(Configuration) is written twice: e.g.
            // ..\Players\$(Platform)\$(Configuration)\X.winmd points at the Release folder for
            // Debug and Release builds, while other configurations keep the placeholder, which
            // expands to the active configuration such as Master.
            if (!this.SourceBuild && path.Contains("$(Configuration)"))
            {
                developmentItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name),
                                                                              this.GetElement("HintPath", path.Replace("$(Configuration)", "Release")))); // Release is for final profiling.

                masterItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name),
                                                                         this.GetElement("HintPath", path)));
            }
            else if (this.SourceBuild && library.Native && library.WinMd) // Building VS solution from source - we need to use _ExplicitReference
            {
                // In a source build a native WinMD is listed by path alone as _ExplicitReference,
                // with no name or HintPath.
                defaultItemGroup.AppendChild(this.GetElement("_ExplicitReference", this.GetAttribute("Include", path)));
            }
            else
            {
                // Every remaining library, including configuration-dependent paths in a source
                // build, is referenced by name with its hint path as given.
                defaultItemGroup.AppendChild(this.GetElement("Reference", this.GetAttribute("Include", library.Name),
                                                                          this.GetElement("HintPath", path)));
            }
        }
		
		// Empty groups are not emitted, so a project without unconditional references gets no
		// empty ItemGroup.
		if (defaultItemGroup.HasChildNodes)
		{
			yield return defaultItemGroup;                                 
        }

        // masterItemGroup is filled in the same branch as developmentItemGroup, so checking one
        // covers both.
        if (developmentItemGroup.HasChildNodes)
        {
            XmlElement choose = this.GetElement("Choose");
			choose.AppendChild(this.GetElement("When", this.GetAttribute("Condition", " '$(Configuration)' == 'Debug' Or '$(Configuration)' == 'Release' "), developmentItemGroup));
			choose.AppendChild(this.GetElement("Otherwise", masterItemGroup));

			yield return choose;
        }
    }
    
    private XmlElement GetResourcesItemGroup()
    {
        return this.GetElement("ItemGroup", this.GetElement("EmbeddedResource", this.GetAttribute("Include", @"Resources\AppResources.resx"),
                                                                                this.GetElement("Generator", "PublicResXFileCodeGenerator"),
                                                                                this.GetElement("LastGenOutput", "AppResources.Designer.cs")));
    }
    
    /// <summary>
    /// Like Save, it leaves an existing file alone and builds its tree in the shared document
    /// field, which it clears afterwards.
    /// </summary>
    public void SaveUser(string fileName)
    {
        if (!File.Exists(fileName))
        {
            this.document = new XmlDocument();
            this.document.AppendChild(this.document.CreateXmlDeclaration("1.0", "utf-8", null));
            this.document.AppendChild(this.GetUserProjectElement());
            this.document.Save(fileName);
            this.document = null;
        }
    }
    
    private XmlElement GetUserProjectElement()
    {
        // The user file repeats the six configuration and platform pairs and adds flavor settings
        // under ProjectExtensions; a source build selects the Native debugger and agent, otherwise
        // Managed.
        return this.GetElement("Project", this.GetAttribute("ToolsVersion", "4.0"),
                                          this.GetUserPropertyGroup("Debug", "ARM"),
                                          this.GetUserPropertyGroup("Master", "ARM"),
                                          this.GetUserPropertyGroup("Release", "ARM"),
                                          this.GetUserPropertyGroup("Debug", "x86"),
                                          this.GetUserPropertyGroup("Master", "x86"),
                                          this.GetUserPropertyGroup("Release", "x86"),
                                          this.GetElement("ProjectExtensions",
                                                          this.GetElement("VisualStudio",
                                                                          this.GetElement("FlavorProperties", this.GetAttribute("GUID", "{C089C8C0-30E0-4E22-80C0-CE093F111A43}"),
                                                                                                              this.GetElement("SilverlightMobileCSProjectFlavor",
                                                                                                                              this.GetElement("FullDeploy", "False"),
                                                                                                                              this.GetElement("DebuggerType", this.SourceBuild ? "Native" : "Managed"),
                                                                                                                              this.GetElement("DebuggerAgentType", this.SourceBuild ? "Native" : "Managed"),
                                                                                                                              this.GetElement("Tombstone", "False"))))));
    }

    private XmlElement GetUserPropertyGroup(string configuration, string platform)
    {
        // Same pairs as GetPropertyGroup, though this Condition string has no padding spaces; each
        // group carries the same fixed deploy command and ID values.
        return this.GetElement("PropertyGroup", this.GetAttribute("Condition", string.Format("'$(Configuration)|$(Platform)' == '{0}|{1}'", configuration, platform)),
                                                this.GetElement("CurrentDeployCmdId", "256"),
                                                this.GetElement("CurrentDeployID", "30F105C9-681E-420b-A277-7C086EAD8A4E"));
    }
}
