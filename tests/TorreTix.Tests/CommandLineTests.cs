/*
 * Tests for command-line handling: help text, rejected option combinations, log levels, and the
 * exit codes that tell option errors apart from unexpected errors. Each case starts the tool as a
 * separate process.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace TorreTix.Tests;

public class CommandLineTests
{
    [Fact]
    public void HelpShowsVersionUsageAndOptions()
    {
        using var app = new TestApp();
        // -h alone needs no Java or Gradle options and exits with 0.
        var (exitCode, output) = app.Run("-h");
        Assert.Equal(0, exitCode);
        Assert.Contains("v10.24.0.1", output);
        Assert.Contains("Usage: torretix [OPTIONS]+ FILENAME", output);
        foreach (var option in new[] { "--help", "--serve", "--port=PORT", "--java-home=DIRECTORY", "--gradle-home", "--target=", "--generate-sbom" })
            Assert.Contains(option, output);
    }

    [Fact]
    public void OptionErrorsPrintTheMessageAndTheHelp()
    {
        using var app = new TestApp();
        // Each pair is an argument list and the message it must produce. Examples: Java exe path
        // without Java home, no file or two files, port 0, -o with deploy, an SBOM path with the
        // sbom target, an unknown target, and a file given with --serve.
        var cases = new[]
        {
            (new[] { "--java-exe-path=" + app.Java, "app/App.mpr" }, "ERROR: Java Home directory is not specified."),
            (app.J, "ERROR: Build options are not specified."),
            (app.J.Concat(new[] { "a.mpr", "b.mpr" }).ToArray(), "ERROR: Build options are not specified."),
            (app.J.Concat(new[] { "--port=0", "app/App.mpr" }).ToArray(), "ERROR: Specified 'port' is invalid."),
            (app.J.Concat(new[] { "--target=deploy", "-o", "x.mda", "app/App.mpr" }).ToArray(), "ERROR: The output file can not be specified for target 'deploy'."),
            (app.J.Concat(new[] { "--target=sbom", "--sbom-output-path=x", "app/App.mpr" }).ToArray(), "ERROR: SBOM output path is not supported"),
            (app.J.Concat(new[] { "--target=foo", "app/App.mpr" }).ToArray(), "Invalid target 'foo'."),
            (app.J.Concat(new[] { "--serve", "app/App.mpr" }).ToArray(), "ERROR: Unrecognized arguments app/App.mpr"),
        };
        foreach (var (args, message) in cases)
        {
            var (exitCode, output) = app.Run(args);
            // Option errors exit with 2, unlike build failures (3), and always print the usage
            // text after the message.
            Assert.Equal(2, exitCode);
            Assert.Contains(message, output);
            Assert.Contains("Usage: torretix", output);
        }
    }

    [Fact]
    public void AnEscapedExceptionIsAnUnknownError()
    {
        using var app = new TestApp();
        // The Gradle home given is the app folder itself, which has no bin/gradle. The failure
        // escapes as an exception and ends with exit code 1 instead of 3.
        var (exitCode, output) = app.Run(app.JavaOptions.Append("--gradle-home=" + app.Dir).Append("app/App.mpr").ToArray());
        Assert.Equal(1, exitCode);
        Assert.Contains($"ERROR: Path '{app.Dir}' does not contain a supported Gradle installation", output);
    }

    [Fact]
    public void LogLevelShowsTheDebugLines()
    {
        using var app = new TestApp();
        var (exitCode, output) = app.Run(app.J.Append("--log-level=Debug").Append("app/App.mpr").ToArray());
        Assert.Equal(0, exitCode);
        Assert.Contains("Deciding to either refresh or completely reload the project", output);
        Assert.Contains("Project version: 10.24.0.1", output);
        // Without --log-level the debug line is absent, which proves the Debug level is what made
        // it appear in the first run.
        Assert.DoesNotContain("Deciding to", app.Run(app.J.Append("app/App.mpr").ToArray()).Output);
    }
}
