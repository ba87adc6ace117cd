/*
 * A build error: a message, plus optional details that may be null.
 */
namespace Zenranix.TorreTix
{
	public interface IBuildError
	{
		string Message { get; }
		string? Details { get; }
	}
}
