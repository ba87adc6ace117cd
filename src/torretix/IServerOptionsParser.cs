/*
 * Names a distinct parser type for server options, adding no members.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IServerOptionsParser : IOptionsParser<IServerOptions>
	{
	}
}
