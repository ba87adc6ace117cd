/*
 * Execution options naming the Java and Gradle locations, plus extra Gradle arguments.
 */
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	interface IJavaOptions : IExecutionOptions
	{
		string JavaHomeDir { get; }
		string JavaExePath { get; }
		string GradleHomeDir { get; }
		string ExtraGradleArguments { get; }
	}
}
