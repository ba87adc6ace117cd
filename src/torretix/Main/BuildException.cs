/*
 * Build failure exception that BuildRunnerMode catches, prints and writes to the errors file.
 */
using System;
namespace Zenranix.TorreTix;

public class BuildException : Exception
{
	public BuildException(string message, Exception innerException) : base(message, innerException)
	{
	}

	public BuildException(string message) : base(message)
	{
	}
}
