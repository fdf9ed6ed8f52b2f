global using System;
global using System.Diagnostics.CodeAnalysis;
global using System.Reflection;
global using System.Runtime.InteropServices;
internal static class ThisAssembly
{
        /// <summary>Gets the commit identifier.</summary>
	internal const string GitCommitId = "5160b298fa007a2b278d50cbb00182bfb861821b";
        /// <summary>Gets the commit date.</summary>
	internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638923179250000000L, global::System.DateTimeKind.Utc);
        /// <summary>Gets the assembly configuration.</summary>
	internal const string AssemblyConfiguration = "Release";
        /// <summary>Gets the assembly file version.</summary>
	internal const string AssemblyFileVersion = "1.1.22.20832";
        /// <summary>Gets the assembly informational version.</summary>
	internal const string? AssemblyInformationalVersion = "1.1.22+5160b298fa";
        /// <summary>Gets the assembly name.</summary>
	internal const string AssemblyName = "WmWebClientExtensions";
        /// <summary>Gets the assembly version.</summary>
	internal const string AssemblyVersion = "1.1.0.0";
	
        /// <summary>Gets the root namespace for the current project.</summary>
    internal const string RootNamespace = "WebClientExtensions";
        /// <summary>Gets a value indicating whether this is a public release.</summary>
	internal const bool IsPublicRelease = true;
	/// <summary>Gets a value indicating whether this is a pre-release.</summary>
	internal const bool IsPrerelease = false;
}
