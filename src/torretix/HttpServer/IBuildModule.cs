/*
 * Build status values, and a build entry point that returns an HTTP status with a body object.
 */
using System.Net;
using Zenranix.Common;

namespace Zenranix.TorreTix.HttpServer
{
	enum BuildStatus
	{
		Success,
		Failure,
		Busy
	}

	public interface IBuildModule
	{
		(HttpStatusCode StatusCode, object Model) ExecuteBuild([NotNull] BuildRequestModel model);
	}
}
