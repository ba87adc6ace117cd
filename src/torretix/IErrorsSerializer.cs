/*
 * Turns collected error contents into a JSON string; the input must not be null.
 */
using Zenranix.Common;

namespace Zenranix.TorreTix;

public interface IErrorsSerializer
{
	string SerializeToJson([NotNull] ErrorContents errorContents);
}
