// Stands in for the Zenranix Modeler, the host program that TorreTix calls: the software bill of materials
// (CycloneDX JSON) and the deployment worker that writes it during a build. Only the members that src/ calls.
using System.IO;
using System.Linq;
using System.Text.Json;
using Zenranix.Governance.Api;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Governance.Api
{
    public interface IZenranixAppSbomGenerator
    {
        Result GenerateAndExport(IProject project, string outputFilePath);
    }

    /// <summary>The app as the application component, and a library component for each .jar in the app's userlib folder.</summary>
    [Service]
    internal class ZenranixAppSbomGenerator : IZenranixAppSbomGenerator
    {
        public Result GenerateAndExport(IProject project, string outputFilePath)
        {
            var userlib = Path.Combine(Path.GetDirectoryName(project.FilePath) ?? "", "userlib");
            var jars = Directory.Exists(userlib) ? Directory.GetFiles(userlib, "*.jar").OrderBy(f => f).ToArray() : new string[0];
            var bom = new
            {
                bomFormat = "CycloneDX",
                specVersion = "1.5",
                version = 1,
                metadata = new { component = new { type = "application", name = project.Name, version = project.ModelVersion } },
                components = jars.Select(jar => new { type = "library", name = Path.GetFileNameWithoutExtension(jar) })
            };
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFilePath)));
                File.WriteAllText(outputFilePath, JsonSerializer.Serialize(bom, new JsonSerializerOptions { WriteIndented = true }));
                return Result.Success();
            }
            catch (IOException ex)
            {
                return Result.Failure(ex.Message, ex);
            }
        }
    }
}

namespace Zenranix.Modeler.Governance.Deployment
{
    public interface ISbomGenerationOptions
    {
        bool GenerateSbomOnBuild { get; set; }
        string ForceOutputPath { get; set; }
    }

    [Service]
    internal class SbomGenerationOptions : ISbomGenerationOptions
    {
        public bool GenerateSbomOnBuild { get; set; }
        public string ForceOutputPath { get; set; }
    }

    /// <summary>Writes the SBOM during package and deploy: to the forced path, else into the deployment folder.</summary>
    [Service]
    internal class SbomDeploymentWorker : IDeploymentWorker
    {
        private readonly ISbomGenerationOptions options;
        private readonly IZenranixAppSbomGenerator generator;

        public SbomDeploymentWorker(ISbomGenerationOptions options, IZenranixAppSbomGenerator generator)
        {
            this.options = options;
            this.generator = generator;
        }

        public Step CreateStep(IProject project)
        {
            if (!options.GenerateSbomOnBuild)
                return null;
            var outputFilePath = string.IsNullOrEmpty(options.ForceOutputPath) ? Path.Combine(project.DeploymentDir, "sbom.json") : options.ForceOutputPath;
            return new Step("Generating software bill of materials", progress =>
            {
                var result = generator.GenerateAndExport(project, outputFilePath);
                if (result.Failed)
                    throw new DeploymentException("The software bill of materials could not be generated.", result.ErrorMessage);
                progress.ReportMessage("Software bill of materials written to " + outputFilePath);
            });
        }
    }
}
