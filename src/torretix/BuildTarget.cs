/*
 * Build kinds; the help samples fill the string Target through ToString of these values.
 */
namespace Zenranix.TorreTix
{
	enum BuildTarget
	{
		Package,
		Deploy,
		SBOM
	}
}
