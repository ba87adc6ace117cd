/*
 * Carries out a build with the given options, reporting restart need or cancelation.
 */
namespace Zenranix.TorreTix
{
	interface IBuildRunner
	{
		ExecutionStatus Execute(IBuildOptions options);
	}
}
