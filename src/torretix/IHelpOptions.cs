/*
 * Option flag telling whether help text was asked for.
 */
namespace Zenranix.TorreTix
{
	interface IHelpOptions
	{
		bool ShowHelp { get; }
	}
}
