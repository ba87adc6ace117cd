/*
 * Success response body that also reports whether a restart is required after the build.
 */
using Zenranix.Common;

namespace Zenranix.TorreTix.HttpServer;

class SuccessResponseModel : BuildResponseModel
{
	public SuccessResponseModel(bool restartRequired) : base(BuildStatus.Success)
	{
		RestartRequired = restartRequired;
	}

	[UsedImplicitly]
	public bool RestartRequired { get; set; }
}
