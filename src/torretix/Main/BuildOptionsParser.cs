/*
 * Declares the build command's switches and how each one writes into a BuildOptions instance, on
 * top of the shared OptionsParserBase. Each switch's callback runs during parsing, so values land
 * directly on the options object. The single leftover positional argument becomes the project file
 * path. An unknown target name raises an OptionException while parsing.
 */
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Mono.Options;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Zenranix.TorreTix;

[Service]
internal class BuildOptionsParser : OptionsParserBase<IBuildOptions, BuildOptions>, IBuildOptionsParser
{
	protected override OptionSet CreateOptionSet(BuildOptions options)
	{
		// Names ending in '=' take a value; the others are flags whose callbacks ignore their
		// argument and set a boolean to true. 'o|output=' registers a short and a long name. In
		// the interpolated strings, '{{' yields a literal brace, so {FILENAME} appears in the help
		// as the value placeholder.
		return new OptionSet {
					{"target=", $"the target of this build: 'package', 'deploy', or 'sbom'." + Environment.NewLine +
						@"The default is 'package'.",
						v => options.Target = ParseBuildTarget(v)},
					{"o|output=", $"for the target 'package' this is the {{FILENAME}} of the MDA file. The default is 'out.mda'." + Environment.NewLine
						+ "For target 'sbom' this is the {FILENAME} of the Cyclone DX file that will be written. The default is 'sbom.json' in in the current directory.",
						v => options.OutputFilePath = v},
					{"model-version=", "the model {VERSION} that is embedded in the deployment package.",
						v => options.ModelVersion = v},
					{"model-description=", "the model {DESCRIPTION} that is embedded in the deployment package.",
						v => options.ModelDescription = v},
					{"project-name=", "the project {NAME} that is registered in the Zenranix Runtime.",
						v => options.ProjectName = v},
					{"loose-version-check", "use less strict version check, i.e., allow conversion from earlier versions.",
						_ => options.UseLooseVersionCheck = true},
					{"write-errors=", "write all errors, warnings and deprecations in the project to {FILENAME}, in JSON format." + Environment.NewLine
						+ "the file is only written if the project has errors.",
						v => options.ProblemsJsonFileName = v},
					{"java-debug-info", "generate all debugging information when compiling Java code (local variables, source files and line numbers). By default, only source files and line numbers are included.",
						_ => options.GenerateFullJavaDebugInfo = true},
					{"generate-sbom", "generate a software bill of materials when the target is 'package' or 'deploy'", 
						_ => options.GenerateSbom = true},
					{"sbom-output-path=", $"force a different file path to save the software bill of material (SBOM) file to.{Environment.NewLine}" +
						$"By default it will be saved under 'deployment\\sbom.json' " +
						$"in the App directory when the target is 'package' or 'deploy' and --generate-sbom is used.{Environment.NewLine}" + Environment.NewLine +
						@"Please note that this parameter is deprecated and will be replaced by --target=sbom to only generate a SBOM. The location can be specified using --output, and when including a SBOM in deployment or building an MDA file the default location can no longer be changed in Zenranix 11.", 
						v => options.ForceSbomOutputPath = v}
		};
	}

	/// <summary>
	/// The leftover arguments are whatever the option set did not consume, such as the project file
	/// path.
	/// </summary>
	protected override bool PerformExtraArgumentsAction(BuildOptions options, List<string> extraArgs)
	{
		// Exactly one leftover is required; zero, or two or more, returns false without setting
		// ProjectFilePath.
		if (extraArgs.Count != 1)
		{
			return false;
		}
		options.ProjectFilePath = extraArgs[0];
		// The path is stored first, and the base class result then decides the outcome.
		return base.PerformExtraArgumentsAction(options, extraArgs);
	}

	/// <summary>
	/// Matching is exact and case-sensitive: 'Deploy' or 'SBOM' falls to the default arm and throws
	/// an OptionException tied to the 'target' option.
	/// </summary>
	private static BuildTarget ParseBuildTarget(string target)
	{
		return target switch
		{
			"package" => BuildTarget.Package,
			"deploy" => BuildTarget.Deploy,
			"sbom" => BuildTarget.SBOM,
			_ => throw new OptionException("Invalid target '" + target + "'. Use either 'package' or 'deploy'.", "target"),
		};
	}
}
