/*
 * Builds the payload for the JSON errors file, which holds build errors and model problems. Each
 * factory wraps one exception as a single BuildError. Only the deployment-check factory carries
 * problems; the other factories use a shared empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Common;
using Zenranix.Modeler.Deployment;

namespace Zenranix.TorreTix;

public class ErrorContents
{
	/// <summary>
	/// These shared empty sequences let the parameterless constructor and the factories supply
	/// empty sequences instead of null.
	/// </summary>
	private static readonly IEnumerable<IBuildError> emptyBuildErrors = Enumerable.Empty<IBuildError>();
	private static readonly IEnumerable<IProblemInfo> emptyProblems = Enumerable.Empty<IProblemInfo>();

	public IEnumerable<IBuildError> BuildErrors { get; set; }
	public IEnumerable<IProblemInfo> Problems { get; set; }

	public ErrorContents() : this(emptyBuildErrors, emptyProblems) { }

	public ErrorContents(IEnumerable<IBuildError> buildErrors, IEnumerable<IProblemInfo> problems)
	{
		BuildErrors = buildErrors;
		Problems = problems;
	}

	/// <summary>
	/// Both Message and Details are copied from the exception into the single BuildError.
	/// </summary>
	public static ErrorContents FromDeploymentException(DeploymentException deploymentException)
	{
		return new ErrorContents(new[] {
			new BuildError
			{
				Message = deploymentException.Message,
				Details = deploymentException.Details
			}
		}, emptyProblems);
	}

	/// <summary>
	/// BuildException has no Details, so that field stays null.
	/// </summary>
	public static ErrorContents FromBuildException(BuildException buildException)
	{
		return new ErrorContents(new[] {
			new BuildError
			{
				Message = buildException.Message,
			}
		}, emptyProblems);
	}

	/// <summary>
	/// The check exception's problem list is passed on unchanged as Problems.
	/// </summary>
	public static ErrorContents FromDeploymentCheckException(DeploymentCheckException deploymentCheckException)
	{
		return new ErrorContents(new[] {
			new BuildError
			{
				Message = deploymentCheckException.Message,
				Details = deploymentCheckException.Details
			}
		}, deploymentCheckException.Problems);
	}
}
