/*
 * Build metadata as compile-time constants: configuration, version strings, assembly name, source
 * commit identifier and date, release flags and root namespace.
 */
using System;
using System.Reflection;

static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.1.22.20832";
    internal const string AssemblyInformationalVersion = "1.1.22+5160b298fa";
    internal const string AssemblyName = "WmGraphQL";
    internal const string AssemblyVersion = "1.1.0.0";
    internal const string GitCommitId = "5160b298fa007a2b278d50cbb00182bfb861821b";
    /// <summary>
    /// Built from a tick count with UTC kind, so it carries no local offset.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638923179250000000, DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "GraphQL";
}
