using Zenranix.Modeler.Main;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
	/// <summary>
	/// Dev mode is always off, and no version impersonation or DTAP override is ever applied.
	/// </summary>
	[Service]
	internal class TorreTixDevSettingsProvider : IDevSettingsProvider
	{
		public bool IsDevModeEnabled
		{
			get { return false; }
		}

		public Option<string> ImpersonatedVersion
		{
			get { return Option.Empty<string>(); }
		}

		public Option<DtapEnvironment> OverriddenDtapEnvironment
		{
			get { return Option.Empty<DtapEnvironment>(); }
		}
	}
}
