// A plain stand-in of the Unity WP8 player package's project template, not the package.
using System.Reflection;

[assembly: AssemblyTitle("UNITY_TEMPLATE_NAME")]
[assembly: AssemblyDescription("UNITY_TEMPLATE_DESCRIPTION")]
[assembly: AssemblyCompany("UNITY_TEMPLATE_COMPANY")]
[assembly: AssemblyProduct("UNITY_TEMPLATE_PACKAGE")]
[assembly: AssemblyVersion("1.0.0.0")]
