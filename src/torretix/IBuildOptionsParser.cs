/*
 * Names a distinct parser type for build options, adding no members.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IBuildOptionsParser : IOptionsParser<IBuildOptions>
	{
	}
}
