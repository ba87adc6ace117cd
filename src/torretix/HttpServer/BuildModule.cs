/*
 * Turns a parsed build request into an HTTP status and a response model for the server to
 * serialize. ExecuteBuild maps the request onto server-mode build options, checks them and hands
 * them to the build runner. It then picks the model from the outcome: option errors and unexpected
 * errors become 400 with a help message, while build and deployment failures become 200 with a
 * failed-build model carrying serialized error details. A completed run becomes 200 with a success
 * or busy model. Every path ends in CreateResult, which logs the model's status to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Zenranix.Common;
using Zenranix.Common.Util;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Utility;
using Zenranix.TorreTix.HttpServer;
using Newtonsoft.Json.Linq;

namespace Zenranix.TorreTix.HttpServer;

[Service]
internal class BuildModule : IBuildModule
{
	readonly IBuildRunner buildRunner;
	readonly IErrorsSerializer errorsSerializer;

	public BuildModule([NotNull] IBuildRunner buildRunner,
										[NotNull] IErrorsSerializer errorsSerializer)
	{
		this.buildRunner = buildRunner ?? throw new ArgumentNullException(nameof(buildRunner));
		this.errorsSerializer = errorsSerializer ?? throw new ArgumentNullException(nameof(errorsSerializer));
	}

	public (HttpStatusCode StatusCode, object Model) ExecuteBuild(BuildRequestModel model)
	{
		Console.WriteLine("Request received.");

		ExecutionStatus status;
		BuildResponseModel responseModel;

		try
		{
			var buildOptions = GetBuildArguments(model);
			// Check runs before Execute, and anything it throws is sorted by the catch clauses
			// below, the same as exceptions from the runner.
			buildOptions.Check(new List<string>());
			status = buildRunner.Execute(buildOptions);
		}
		catch (OptionConfigurationException exception)
		{
			return CreateResult(HttpStatusCode.BadRequest, new HelpBuildResponseModel(exception.Message));
		}
		catch (DeploymentCheckException exception)
		{
			// Catch clauses are tried in the order written, so an exception is handled by the
			// first listed type it is an instance of, and that clause picks its error contents.
			return CreateFailedBuildResult(exception, ErrorContents.FromDeploymentCheckException(exception));
		}
		catch (BuildException exception)
		{
			return CreateFailedBuildResult(exception, ErrorContents.FromBuildException(exception));
		}
		catch (DeploymentException exception)
		{
			return CreateFailedBuildResult(exception, ErrorContents.FromDeploymentException(exception));
		}
		catch (Exception exception)
		{
			Console.WriteLine($"ERROR: {exception}");
			// An invalid target from GetBuildArguments throws ArgumentException and lands here, so
			// it is answered as a 400 help response rather than a failed build.
			return CreateResult(HttpStatusCode.BadRequest, new HelpBuildResponseModel(exception.Message));
		}

		// Only a Canceled status gives the busy model; every other status counts as success, with
		// the restart flag set only for FinishedRestartRequired.
		responseModel = status != ExecutionStatus.Canceled
											 ? new SuccessResponseModel(status == ExecutionStatus.FinishedRestartRequired)
											 : new BusyResponseModel();

		return CreateResult(HttpStatusCode.OK, responseModel);
	}

	(HttpStatusCode StatusCode, object Model) CreateFailedBuildResult(Exception exception, ErrorContents errorContents)
	{
		Console.WriteLine($"ERROR: {exception}");

		// Parsing the serialized errors back into a JObject makes them appear as a nested JSON
		// object in the response body instead of an escaped string.
		var errorsJson = errorsSerializer.SerializeToJson(errorContents);

		// A failed build still answers 200 OK; the client tells failure apart by the model type,
		// not by the status code.
		return CreateResult(HttpStatusCode.OK, new FailedBuildResponseModel(exception.Message, JObject.Parse(errorsJson)));
	}

	static (HttpStatusCode StatusCode, object Model) CreateResult(HttpStatusCode statusCode, BuildResponseModel model)
	{
		Console.WriteLine($"Request processed with the result: {model.Status}.");
		Console.WriteLine(Environment.NewLine);
		return (statusCode, model);
	}

	static IBuildOptions GetBuildArguments(BuildRequestModel model)
	{
		// Target is matched to BuildTarget names case-insensitively; an unknown name throws with a
		// message listing every valid name.
		if (!Enum.TryParse(model.Target, true, out BuildTarget target))
		{
			var validValues = EnumUtil.GetValues<BuildTarget>().Select(x => x.ToString());
			throw new ArgumentException($"Specified 'target' is invalid. Valid values are {StringUtil.CommasAnd(validValues, " and ")}.");
		}

		// Nullable flags left out of the request default to false here.
		return new ServerModeBuildOptions
		{
			Target = target,
			ProjectFilePath = model.ProjectFilePath,
			UseLooseVersionCheck = model.UseLooseVersionCheck ?? false,
			OutputFilePath = model.MdaFilePath,
			ModelDescription = model.ModelDescription,
			ModelVersion = model.ModelVersion,
			ProjectName = model.ProjectName,
			ForceFullDeployment = model.ForceFullDeployment ?? false,
		};
	}
}
