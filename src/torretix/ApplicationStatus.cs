/*
 * Outcome codes for an application run, with fixed numeric values; zero means success.
 */
namespace Zenranix.TorreTix
{
	enum ApplicationStatus
	{
		ErrorSuccess       = 0,
		ErrorUnknownError  = 1,
		ErrorParsingOptions = 2,
		ErrorBuildError    = 3,
		ErrorServeError    = 4,
		Continue           = 5
	}
}
