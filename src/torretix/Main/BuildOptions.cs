/*
 * Holds the parsed build settings and checks their combinations. BuildOptionsParser fills the
 * properties, and BuildRunnerMode calls Check before BuildRunner reads them. Each violated rule
 * throws an OptionConfigurationException, which ApplicationRunner reports with the help text.
 */
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Core;
using System.Collections.Generic;
namespace Zenranix.TorreTix;

internal class BuildOptions : IBuildOptions, IExecutionOptions
{
	public BuildOptions()
	{
		// Package is the default, so leaving out --target builds an MDA file.
		Target = BuildTarget.Package;
	}
	public bool UseLooseVersionCheck
	{
		get;
		set;
	}
	public string OutputFilePath
	{
		get;
		set;
	}
	public string ModelVersion
	{
		get;
		set;
	}
	public string ModelDescription
	{
		get;
		set;
	}
	public string ProjectName
	{
		get;
		set;
	}
	public BuildTarget Target
	{
		get;
		set;
	}
	public string ProblemsJsonFileName
	{
		get;
		set;
	}
	public string ProjectFilePath
	{
		get;
		set;
	}
	public bool ForceFullDeployment
	{
		get;
		set;
	}
	public bool GenerateFullJavaDebugInfo
	{
		get;
		set;
	}
	public bool GenerateSbom
	{
		get;
		set;
	}
	public string ForceSbomOutputPath
	{
		get;
		set;
	}

	/// <summary>
	/// The checks run in order and the first violation wins; extraArgs is not read.
	/// </summary>
	public virtual void Check(IList<string> extraArgs)
	{
		// A deploy build writes no package file, so an explicit output path is rejected.
		if (Target == BuildTarget.Deploy && OutputFilePath != null)
		{
			throw new OptionConfigurationException("The output file can not be specified for target 'deploy'.");
		}

		if (string.IsNullOrEmpty(ProjectFilePath))
		{
			throw new OptionConfigurationException("The project file is not specified.");
		}
		// For the sbom target the file location comes from --output, so the separate SBOM path
		// option is refused.
		if (Target == BuildTarget.SBOM && !string.IsNullOrEmpty(ForceSbomOutputPath))
		{
			throw new OptionConfigurationException("SBOM output path is not supported when the target is 'sbom', please use '--output'.");
		}
	}
}
