/*
 * Option checks for server mode, run after the base checks. Package builds need an output path,
 * and any output or project path given must be an absolute local file path.
 */
using System;
using System.Collections.Generic;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.TorreTix;

namespace Zenranix.TorreTix.HttpServer;

internal class ServerModeBuildOptions : BuildOptions
{
	public override void Check(IList<string> extraArgs)
	{
		base.Check(extraArgs);

		if (Target == BuildTarget.Package && string.IsNullOrEmpty(OutputFilePath))
		{
			throw new OptionConfigurationException("'output' should be specified for target 'package'.");
		}

		if (!string.IsNullOrEmpty(OutputFilePath) && !IsAbsoluteFilePath(OutputFilePath))
		{
			throw new OptionConfigurationException($"'output' should be an absolute path.");
		}

		if (!string.IsNullOrEmpty(ProjectFilePath) && !IsAbsoluteFilePath(ProjectFilePath))
		{
			throw new OptionConfigurationException($"the project file path should be an absolute path.");
		}
	}

	static bool IsAbsoluteFilePath(string filePath)
	{
		// A path that parses as an absolute URI passes only if it is a file URI and not a UNC one.
		if (Uri.TryCreate(filePath, UriKind.Absolute, out var filePathAsUri))
			return filePathAsUri.IsFile && !filePathAsUri.IsUnc;
		// Otherwise the path must be rooted and fully qualified, and must not end in a directory
		// separator.
		return System.IO.Path.IsPathRooted(filePath)
					 && System.IO.Path.IsPathFullyQualified(filePath)
					 && !System.IO.Path.EndsInDirectorySeparator(filePath);
	}
}
