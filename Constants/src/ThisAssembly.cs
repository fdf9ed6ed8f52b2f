using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

/// <summary>
/// The information about the current library build.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
	/// <summary>
	/// The version of the assembly, as specified in the csproj / assembly attributes.
	/// </summary>
	internal const string AssemblyVersion = "1.1.0.0";

	/// <summary>
	/// The nuget package version with semantic versioning.
	/// </summary>
	internal const string AssemblyInformationalVersion = "1.1.22+5160b298fa";

	/// <summary>
	/// The file version to apply to the compiled binaries.
	/// </summary>
	internal const string AssemblyFileVersion = "1.1.22.20832";

	/// <summary>
	/// The title of the library.
	/// </summary>
	internal const string AssemblyTitle = "WmConstants";

	/// <summary>
	/// The name of this assembly.
	/// </summary>
	internal const string AssemblyName = "WmConstants";

	/// <summary>
	/// The commit ID for the source used to build this binary.
	/// </summary>
	internal const string GitCommitId = "5160b298fa007a2b278d50cbb00182bfb861821b";

	/// <summary>
	/// The date of the commit used to build this binary.
	/// </summary>
	/// <remarks>
	/// The date is expressed in UTC.
	/// </remarks>
	internal static readonly System.DateTime GitCommitDate = new System.DateTime(638923179250000000, System.DateTimeKind.Utc);

	/// <summary>
	/// The build configuration used to produce this binary.
	/// </summary>
	internal const string AssemblyConfiguration = "Release";

	/// <summary>
	/// A value indicating whether this is a prerelease build.
	/// </summary>
	internal const bool IsPrerelease = false;

	/// <summary>
	/// A value indicating whether this is a public release build.
	/// </summary>
	internal const bool IsPublicRelease = true;

	/// <summary>
	/// The default namespace of the project.
	/// </summary>
	internal const string RootNamespace = "Constants";
}
