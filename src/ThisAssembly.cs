/*
 * Build constants that Nerdbank.GitVersioning writes, as the attribute states: configuration,
 * assembly and file versions, the commit id and commit date, and release flags, for use within the
 * assembly.
 */
using System;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.6.143.54359")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
#pragma warning disable 1591
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "1.0.125.62042";
    internal const string AssemblyInformationalVersion = "1.0.125+f25af382ec";
    internal const string AssemblyName = "Resto.Front.Api.DrabeDex";
    /// <summary>
    /// The title differs from AssemblyName; both are kept exactly as written.
    /// </summary>
    internal const string AssemblyTitle = "Resto.Front.Api.T88FiscalRegister";
    internal const string AssemblyVersion = "1.0.125.62042";
    /// <summary>
    /// The commit date is held as a tick count with UTC kind.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639093551010000000L, System.DateTimeKind.Utc);
    internal const string GitCommitId = "f25af382ecb7c7c3a50b2b11c4611f76a9ee4b4d";
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Marks this build as a public, non-prerelease one.
    /// </summary>
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Resto.Front.Api.DrabeDex";
}
#pragma warning restore 1591
