/*
 * Tests for the software bill of materials, produced either by the sbom target or by
 * --generate-sbom during a package build. They check the CycloneDX JSON content, where the file
 * ends up, and failure when the output path is a folder.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorreTix.Tests;

public class SbomTests
{
    [Fact]
    public void TargetSbomNamesTheAppAndItsJars()
    {
        using var app = new TestApp();
        Directory.CreateDirectory(Path.Combine(app.Dir, "app", "userlib"));
        // The jar files are empty. The expected component names are the file names without .jar.
        File.WriteAllText(Path.Combine(app.Dir, "app", "userlib", "gson-2.10.jar"), "");
        File.WriteAllText(Path.Combine(app.Dir, "app", "userlib", "commons-io-2.11.jar"), "");
        var (exitCode, output) = app.Run(app.J.Concat(new[] { "--target=sbom", "app/App.mpr", "-o", "bom.json", "--model-version=2.0.0" }).ToArray());
        Assert.Equal(0, exitCode);
        Assert.Contains("Software bill of materials generated successfully", output);
        var bom = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "bom.json")));
        Assert.Equal("CycloneDX", (string)bom["bomFormat"]);
        Assert.Equal("App", (string)bom["metadata"]["component"]["name"]);
        Assert.Equal("2.0.0", (string)bom["metadata"]["component"]["version"]);
        // gson was written first, yet the expected order is commons-io then gson, so components
        // are listed in name order rather than file creation order.
        Assert.Equal(new[] { "commons-io-2.11", "gson-2.10" }, bom["components"].Select(c => (string)c["name"]));
    }

    [Fact]
    public void GenerateSbomOnPackageLandsInTheMdaUnlessAPathIsGiven()
    {
        using var app = new TestApp();
        var (exitCode, output) = app.Run(app.J.Concat(new[] { "app/App.mpr", "-o", "out.mda", "--generate-sbom" }).ToArray());
        Assert.Equal(0, exitCode);
        Assert.Contains(" * Generating software bill of materials (SBOM)", output);
        using (var mda = ZipFile.OpenRead(Path.Combine(app.Dir, "out.mda")))
            Assert.NotNull(mda.GetEntry("sbom.json"));

        // Directory.Delete throws if the folder is missing, so the first package run must have
        // created the deployment folder. The second run starts without it.
        Directory.Delete(app.DeploymentDir, true);
        (exitCode, output) = app.Run(app.J.Concat(new[] { "app/App.mpr", "-o", "out.mda", "--generate-sbom", "--sbom-output-path=x/bom.json" }).ToArray());
        Assert.Equal(0, exitCode);
        // With an explicit path, the SBOM is written there (x/bom.json under the app folder) and
        // left out of the archive.
        Assert.Contains("SBOM output path given, SBOM will not be included in package", output);
        Assert.True(File.Exists(Path.Combine(app.Dir, "x", "bom.json")));
        using (var mda = ZipFile.OpenRead(Path.Combine(app.Dir, "out.mda")))
            Assert.Null(mda.GetEntry("sbom.json"));
    }

    [Fact]
    public void AnSbomOutputThatIsAFolderFailsTheBuild()
    {
        using var app = new TestApp();
        // -o names the existing app folder, so writing the SBOM file fails and the build exits
        // with 3.
        var (exitCode, output) = app.Run(app.J.Concat(new[] { "--target=sbom", "app/App.mpr", "-o", "app" }).ToArray());
        Assert.Equal(3, exitCode);
        Assert.Contains("Cannot create SBOM file 'app' because the file is an existing directory", output);
    }
}
