/*
 * Runner mode that parses the build arguments, validates them, runs the build, and turns known
 * build exceptions into console output, an optional JSON errors file and an ApplicationStatus.
 * Missing or invalid options are thrown as OptionConfigurationException, which ApplicationRunner
 * reports together with the help text. The errors file is written only when the write-errors
 * option names a path.
 */
using System;
using System.Collections.Generic;
using Zenranix.Common;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix;

[Service]
internal class BuildRunnerMode : IRunnerMode
{
	private readonly IBuildOptionsParser buildOptionsParser;
	private readonly IBuildRunner buildRunner;
	private readonly IErrorsSerializer errorsSerializer;
	private readonly IFileSystem fileSystem;

	public BuildRunnerMode(
		[NotNull] IBuildOptionsParser buildOptionsParser,
		[NotNull] IBuildRunner buildRunner,
		[NotNull] IErrorsSerializer errorsSerializer,
		[NotNull] IFileSystem fileSystem)
	{
		this.buildOptionsParser = buildOptionsParser ?? throw new ArgumentNullException(nameof(buildOptionsParser));
		this.buildRunner = buildRunner ?? throw new ArgumentNullException(nameof(buildRunner));
		this.errorsSerializer = errorsSerializer ?? throw new ArgumentNullException(nameof(errorsSerializer));
		this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
	}

	/// <summary>
	/// Position among the runner modes; ApplicationRunner runs modes in ascending Weight order.
	/// </summary>
	public int Weight => 200;

	public ApplicationStatus Run(IList<string> args)
	{
		// ValueOrDefault yields null when parsing produced no options, and that case is rejected
		// just below.
		var buildOptions = OptionUtil.ValueOrDefault(this.buildOptionsParser.Parse(args));

		if (buildOptions == null)
		{
			throw new OptionConfigurationException("Build options are not specified.");
		}

		// Validation happens before any build work, so invalid combinations never reach
		// BuildRunner.
		buildOptions.Check(args);
		var status = ExecuteBuild(buildOptions);

		// Any status other than ErrorSuccess prints BUILD FAILED.
		Console.WriteLine(status == ApplicationStatus.ErrorSuccess ? "BUILD SUCCEEDED" : "BUILD FAILED");

		return status;
	}

	/// <summary>
	/// Only the three exception types below are converted to ErrorBuildError; any other exception
	/// propagates out of Run to ApplicationRunner.
	/// </summary>
	private ApplicationStatus ExecuteBuild(IBuildOptions buildOptions)
	{
		try
		{
			this.buildRunner.Execute(buildOptions);
		}
		catch (Modeler.Deployment.DeploymentCheckException deploymentCheckException)
		{
			// Check failures also print their error list, and their problems become the Problems
			// in the errors file.
			Console.WriteLine("ERROR: {0}", deploymentCheckException.Message);
			Console.WriteLine(deploymentCheckException.GetErrorsText());
			WriteToErrorsFileWhenOptionIsSet(buildOptions, ErrorContents.FromDeploymentCheckException(deploymentCheckException));
			return ApplicationStatus.ErrorBuildError;
		}
		catch (BuildException buildException)
		{
			Console.WriteLine("ERROR: {0}", buildException.Message);
			WriteToErrorsFileWhenOptionIsSet(buildOptions,
				ErrorContents.FromBuildException(buildException)
			);
			return ApplicationStatus.ErrorBuildError;
		}
		catch (Modeler.Deployment.DeploymentException deploymentException)
		{
			Console.WriteLine("ERROR: {0}", deploymentException.Message);
			// Details are printed only when they are present.
			if (!string.IsNullOrEmpty(deploymentException.Details))
			{
				Console.WriteLine(deploymentException.Details);
			}
			WriteToErrorsFileWhenOptionIsSet(buildOptions, ErrorContents.FromDeploymentException(deploymentException));
			return ApplicationStatus.ErrorBuildError;
		}

		return ApplicationStatus.ErrorSuccess;
	}

	private void WriteToErrorsFileWhenOptionIsSet(IBuildOptions buildOptions, ErrorContents errorsAndProblems)
	{
		// With no write-errors option, failures are only printed to the console.
		var requestedErrorsFileName = buildOptions.ProblemsJsonFileName;
		if (!string.IsNullOrEmpty(requestedErrorsFileName))
		{
			this.WriteToErrorsFile(requestedErrorsFileName, errorsAndProblems);
		}
	}

	private void WriteToErrorsFile(string filePath, ErrorContents errorsAndProblems)
	{
		var json = this.errorsSerializer.SerializeToJson(errorsAndProblems);

		Console.WriteLine("Writing list of app errors...");
		// The target file is allowed only for this write, and the finally block removes it even if
		// writing throws.
		this.fileSystem.AddAllowedPath(filePath);
		try
		{
			this.fileSystem.WriteAllText(filePath, json);
		}
		finally
		{
			this.fileSystem.RemoveAllowedPath(filePath);
		}
		Console.WriteLine(" * App errors written to file '" + filePath + "'");
	}
}
