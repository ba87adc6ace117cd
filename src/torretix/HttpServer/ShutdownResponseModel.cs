/*
 * Response body holding a single message text, set at construction.
 */
using Zenranix.Common;

namespace Zenranix.TorreTix.HttpServer;

class ShutdownResponseModel
{
	public ShutdownResponseModel(string message)
	{
		Message = message;
	}

	[UsedImplicitly]
	public string Message { get; set; }
}
