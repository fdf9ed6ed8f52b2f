#pragma warning disable
namespace AuthManager
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.7.115+f10670456d")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [ExcludeFromCodeCoverage()]
    internal static class ThisAssembly
    {
        /// <summary>
        /// Gets the commit ID for the HEAD commit when this assembly was built.
        /// </summary>
        internal const string GitCommitId = "5160b298fa007a2b278d50cbb00182bfb861821b";
    
        /// <summary>
        /// Gets the version number for this assembly.
        /// </summary>
        internal const string AssemblyInformationalVersion = "1.1.22+5160b298fa";
    
        /// <summary>
        /// Gets the version number for this assembly.
        /// </summary>
        internal const string AssemblyFileVersion = "1.1.22.20832";
    
        /// <summary>
        /// Gets the version number for this assembly.
        /// </summary>
        internal const string AssemblyVersion = "1.1.0.0";
    
        /// <summary>
        /// Gets the name of this assembly.
        /// </summary>
        internal const string AssemblyName = "WmAuthManager";
    
        /// <summary>
        /// Gets the configuration ("Debug" or "Release") for this assembly.
        /// </summary>
        internal const string AssemblyConfiguration = "Release";
    
        /// <summary>
        /// Gets the UTC date for the HEAD commit when this assembly was built.
        /// </summary>
        internal static readonly System.DateTime GitCommitDate = new System.DateTime(638923179250000000L, System.DateTimeKind.Utc);
    
        /// <summary>
        /// Gets the root namespace for this assembly.
        /// </summary>
        internal const string RootNamespace = "AuthManager";

        /// <summary>
        /// Gets a value indicating whether this build is a public release.
        /// </summary>
        internal const bool IsPublicRelease = true;

        /// <summary>
        /// Gets a value indicating whether this build is a prerelease.
        /// </summary>
        internal const bool IsPrerelease = false;
    }
}
