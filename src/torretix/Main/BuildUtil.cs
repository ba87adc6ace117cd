/*
 * Resolves a path against the current directory, rethrowing any failure as a BuildException that
 * names the described path.
 */
using System;
using System.IO;

namespace Zenranix.TorreTix;

internal static class BuildUtil
{
	public static string NormalizePath(string filePath, string description)
	{
		try
		{
			return Path.GetFullPath(filePath);
		}
		catch (Exception cause)
		{
			throw new BuildException($"Could not get full path for {description}: {filePath}", cause);
		}
	}
}
