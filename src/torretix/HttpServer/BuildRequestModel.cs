using Zenranix.Common;

namespace Zenranix.TorreTix.HttpServer;

public class BuildRequestModel
{
	public string Target { get; set; }
	public string ProjectFilePath { get; set; }
	public bool? UseLooseVersionCheck { get; set; } = null;

	// Parameters specific to the build action
	public string MdaFilePath { get; set; }

	// Parameters specific to the deployment action
	public string ModelVersion { get; set; }
	public string ModelDescription { get; set; }
	public string ProjectName { get; set; }
	public bool? ForceFullDeployment { get; set; } = null;
}
