/*
 * Result of a build execution: finished with or without a restart required, or canceled.
 */
namespace Zenranix.TorreTix
{
	public enum ExecutionStatus
	{
		FinishedRestartRequired = 0,
		FinishedNoRestartRequired,
		Canceled
	}
}
