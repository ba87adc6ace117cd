/*
 * Names a distinct parser type for help options, adding no members.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IHelpOptionsParser : IOptionsParser<IHelpOptions>
	{
	}
}
