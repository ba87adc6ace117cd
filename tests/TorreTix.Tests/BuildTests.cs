/*
 * Tests for one-shot builds, each running the tool as a separate process against a fresh TestApp
 * folder and checking the exit code, the console output and the files it writes. Most runs go
 * through Args, which puts the shared Java and Gradle options in front of the test's own
 * arguments. The expected exit codes are 0 for a successful build and 3 for a failed one. Files
 * such as errors.json and out/App.mda are resolved against the app folder, because that folder is
 * the process's working directory.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorreTix.Tests;

public class BuildTests
{
    /// <summary>
    /// Puts app.J (Java home, Java executable and Gradle home) in front, so each test passes only
    /// the arguments it is actually checking.
    /// </summary>
    private static string[] Args(TestApp app, params string[] args) => app.J.Concat(args).ToArray();

    [Fact]
    public void VersionCheckIsExactUnlessLooseAndNeverAllowsLaterVersions()
    {
        using var app = new TestApp();
        Assert.Equal(0, app.Run(Args(app, "app/App.mpr")).ExitCode);

        TestApp.WriteMpr(Path.Combine(app.Dir, "Old.mpr"), "10.23.0.5");
        var (exitCode, output) = app.Run(Args(app, "Old.mpr"));
        Assert.Equal(3, exitCode);
        Assert.Contains("does not exactly match TorreTix version", output);
        Assert.Contains("BUILD SUCCEEDED", app.Run(Args(app, "--loose-version-check", "Old.mpr")).Output);

        TestApp.WriteMpr(Path.Combine(app.Dir, "New.mpr"), "10.25.0.1");
        (exitCode, output) = app.Run(Args(app, "--loose-version-check", "New.mpr"));
        Assert.Equal(3, exitCode);
        Assert.Contains("BUILD FAILED", output);
    }

    [Fact]
    public void FailedLoadsWriteTheErrorsFile()
    {
        using var app = new TestApp();
        // Gives the .mpr plain text rather than SQLite, so opening it fails with the database
        // error, while Missing.mpr covers a file that does not exist.
        File.WriteAllText(Path.Combine(app.Dir, "Text.mpr"), "no database");
        foreach (var (file, message) in new[] { ("Missing.mpr", "does not exist."), ("Text.mpr", "file is not a database") })
        {
            var (exitCode, output) = app.Run(Args(app, "--write-errors=errors.json", file));
            Assert.Equal(3, exitCode);
            Assert.Contains(" * App errors written to file 'errors.json'", output);
            var errors = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "errors.json")));
            Assert.Contains(message, (string)errors["errors"][0]["message"]);
            Assert.Empty(errors["problems"]);
            // Deleting the file between iterations stops the errors.json from the first case from
            // satisfying the second. It also lets the check after the loop prove that a successful
            // build writes no errors file.
            File.Delete(Path.Combine(app.Dir, "errors.json"));
        }
        Assert.Equal(0, app.Run(Args(app, "--write-errors=errors.json", "app/App.mpr")).ExitCode);
        Assert.False(File.Exists(Path.Combine(app.Dir, "errors.json")));
    }

    [Fact]
    public void PackageWritesTheModelAndItsMetadata()
    {
        using var app = new TestApp();
        // The -o path includes a subfolder, out, which does not exist before the run.
        var (exitCode, output) = app.Run(Args(app, "app/App.mpr", "-o", "out/App.mda", "--model-version=1.2.3",
            "--model-description=First cut", "--project-name=Shop", "--java-debug-info"));
        Assert.Equal(0, exitCode);
        Assert.Contains(" * Model description: First cut", output);
        Assert.Contains("Executing step 'Writing model'", output);
        Assert.Contains("BUILD SUCCEEDED", output);
        using var mda = ZipFile.OpenRead(Path.Combine(app.Dir, "out", "App.mda"));
        using (var model = new MemoryStream())
        {
            mda.GetEntry("model/model.mdp").Open().CopyTo(model);
            // The model entry of the .mda archive must be a byte-for-byte copy of the .mpr file.
            Assert.Equal(File.ReadAllBytes(app.MprPath), model.ToArray());
        }
        var metadata = JObject.Parse(new StreamReader(mda.GetEntry("model/metadata.json").Open()).ReadToEnd());
        // DeepEquals needs the same keys and values in both objects, so metadata.json may hold
        // exactly these four entries and no more.
        var expected = new JObject { ["modelVersion"] = "1.2.3", ["modelDescription"] = "First cut", ["projectName"] = "Shop", ["fullJavaDebugInfo"] = true };
        Assert.True(JToken.DeepEquals(expected, metadata), metadata.ToString());
    }

    [Fact]
    public void DeployWritesTheDeploymentFolderWithDefaultMetadata()
    {
        using var app = new TestApp();
        var (exitCode, output) = app.Run(Args(app, "--target=deploy", "app/App.mpr"));
        Assert.Equal(0, exitCode);
        Assert.Contains("BUILD SUCCEEDED", output);
        Assert.True(File.Exists(Path.Combine(app.DeploymentDir, "model", "model.mdp")));
        var metadata = JObject.Parse(File.ReadAllText(Path.Combine(app.DeploymentDir, "model", "metadata.json")));
        // These are the values written when no metadata options are given. projectName equals App,
        // the base name of App.mpr.
        var expected = new JObject { ["modelVersion"] = "unversioned", ["modelDescription"] = "", ["projectName"] = "App", ["fullJavaDebugInfo"] = false };
        Assert.True(JToken.DeepEquals(expected, metadata), metadata.ToString());
    }

    [Fact]
    public void AMissingJavaExecutableFailsTheBuildWithDetails()
    {
        using var app = new TestApp();
        var missingJava = Path.Combine(app.Dir, "nojava");
        // Builds the options by hand instead of using app.J, so the Java executable path points at
        // a file that was never created.
        var (exitCode, output) = app.Run("--java-home=" + app.Dir, "--java-exe-path=" + missingJava, "--gradle-home=" + app.Gradle,
            "--write-errors=errors.json", "app/App.mpr");
        Assert.Equal(3, exitCode);
        Assert.Contains("BUILD FAILED", output);
        var error = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "errors.json")))["errors"][0];
        // The message in errors.json must also appear on the console after "ERROR: ", and the
        // details must name the missing path and be printed as well.
        Assert.Contains($"ERROR: {error["message"]}", output);
        Assert.Contains(missingJava, (string)error["details"]);
        Assert.Contains((string)error["details"], output);
    }

    [Fact]
    public void GradleComesFromTheOptionOrGradleHome()
    {
        using var app = new TestApp();
        var (exitCode, output) = app.Run(Args(app, "--extra-gradle-arguments=--offline", "app/App.mpr"));
        Assert.Equal(0, exitCode);
        // The reported Gradle command is the bin/gradle file under the Gradle home, followed by
        // the extra arguments as given.
        Assert.Contains($" * Gradle: {Path.Combine(app.Gradle, "bin", "gradle")} --offline", output);

        // No --gradle-home option here: Gradle comes only from the GRADLE_HOME variable that
        // RunWith sets. With no -o the package is written to out.mda in the working folder.
        Assert.Equal(0, app.RunWith(app.Gradle, app.JavaOptions.Append("app/App.mpr").ToArray()).ExitCode);
        Assert.True(File.Exists(Path.Combine(app.Dir, "out.mda")));

        (exitCode, output) = app.Run(app.JavaOptions.Append("app/App.mpr").ToArray());
        // With neither the option nor GRADLE_HOME, no Gradle can be found and the build fails with
        // exit code 3.
        Assert.Equal(3, exitCode);
        Assert.Contains("ERROR: No supported Gradle installation found", output);
    }
}
