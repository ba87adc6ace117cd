/*
 * Builds an SBOM for a project and exports it to a file path, reporting a Result.
 */
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix;

public interface ISbomGenerationProvider
{
	Result GenerateAndExport(IProject project, string outputFilePath);
}
