/*
 * Holds constants for this assembly's name, versions, build configuration and source commit, and
 * flags whether the build is prerelease or public. All of them are compile-time constants except
 * the commit date.
 */
using System;

/// <summary>
/// Stores the values of Configuration (Debug/Release) and Version number.
/// </summary>
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.1.22.20832";
    internal const string AssemblyInformationalVersion = "1.1.22+5160b298fa";
    internal const string AssemblyName = "WmCommonComponents";
    internal const string AssemblyVersion = "1.1.0.0";
    internal const string GitCommitId = "5160b298fa007a2b278d50cbb00182bfb861821b";
    /// <summary>
    /// DateTime cannot be const, so this is static readonly and is built from a tick count of
    /// 100-nanosecond intervals in UTC.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638923179250000000, DateTimeKind.Utc);
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "CommonComponents";
}
