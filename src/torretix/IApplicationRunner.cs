/*
 * Runs the application for a sequence of arguments and returns its outcome status.
 */
using System.Collections.Generic;

namespace Zenranix.TorreTix
{
	interface IApplicationRunner
	{
		ApplicationStatus Run(IEnumerable<string> args);
	}
}
