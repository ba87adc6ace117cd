/*
 * Validates the SBOM output path and, if it is usable, passes the project and path to the SBOM
 * generator and returns its Result. Path problems come back as failed Results, not exceptions.
 */
using Zenranix.Governance.Api;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using System.IO;

namespace Zenranix.TorreTix;

[Service]
internal class SbomGenerationProvider : ISbomGenerationProvider
{
    private readonly IZenranixAppSbomGenerator sbomGenerator;

    public SbomGenerationProvider(IZenranixAppSbomGenerator sbomGenerator)
    {
        this.sbomGenerator = sbomGenerator;
    }

    public Result GenerateAndExport(IProject project, string outputFilePath)
    {
        // Null and empty paths both fail, with a message naming the two options that set the path.
        if (string.IsNullOrEmpty(outputFilePath)) 
        {
            return Result.Failure(Localizations.NotI18n(
                "No output specified for the SBOM. Use '--output' for target 'sbom' and '--sbom-output-path' for other targets"));
        }

        // An existing directory at the path is refused; an existing file is not checked here.
        if (Directory.Exists(outputFilePath))
        {
            return Result.Failure(Localizations.NotI18n($"Cannot create SBOM file '{outputFilePath}' because the file is an existing directory"));
        }

        return sbomGenerator.GenerateAndExport(project, outputFilePath);
    }
}
