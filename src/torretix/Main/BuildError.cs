/*
 * Plain data holder for one build error: a message and optional details.
 */
namespace Zenranix.TorreTix;

public class BuildError : IBuildError
{
	public string Message { get; set; }
	public string Details { get; set; }
}
