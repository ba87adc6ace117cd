/*
 * Loads a project from its file path, applying the version-check and full-deployment flags.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.TorreTix
{
	interface IProjectLoader
	{
		IProject Load(string mprFilePath, bool useLooseVersionCheck, bool forceFullDeployment);
	}
}
