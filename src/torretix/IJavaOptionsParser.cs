/*
 * Names a distinct parser type for Java options, adding no members.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IJavaOptionsParser : IOptionsParser<IJavaOptions>
	{
	}
}
