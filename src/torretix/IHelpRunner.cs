/*
 * Shows help; takes no arguments and yields no result.
 */
namespace Zenranix.TorreTix
{
	interface IHelpRunner
	{
		void ShowHelp();
	}
}
