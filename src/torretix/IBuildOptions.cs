/*
 * Settings a build run reads: target, file paths, version-check and full-deployment flags, and
 * model metadata. The debug-info and SBOM settings can also be changed by callers.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IBuildOptions : IExecutionOptions
	{
		bool UseLooseVersionCheck { get; }
		string OutputFilePath { get; }
		string ModelVersion { get; }
		string ModelDescription { get; }
		string ProjectName { get; }
		BuildTarget Target { get; }
		string ProblemsJsonFileName { get; }
		string ProjectFilePath { get;  }
		bool ForceFullDeployment { get; }
		bool GenerateFullJavaDebugInfo { get; set;}
		bool GenerateSbom { get; set;}
		string ForceSbomOutputPath { get; set;}
	}
}
