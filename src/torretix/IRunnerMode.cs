/*
 * A run mode with a numeric Weight, whose Run returns an application status for the arguments.
 */
using System.Collections.Generic;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
	[RegisterAll]
	interface IRunnerMode
	{
		int Weight { get; }

		ApplicationStatus Run(IList<string> args);
	}
}
