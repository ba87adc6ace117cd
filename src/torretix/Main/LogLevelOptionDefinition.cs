/*
 * Describes a hidden command-line option, log-level, that takes a value naming the logging level.
 */
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.CommandLine;

namespace Zenranix.TorreTix
{
	[Service]
	public class LogLevelOptionDefinition : IOptionDefinition
	{
		public string Name
		{
			get { return "log-level"; }
		}

		public string Description
		{
			get { return "Log level: Fatal|Error|Warn|Info|Debug|Trace|Off"; }
		}

		public bool TakesValue
		{
			// True, so the option expects a value such as Debug or Off.
			get { return true; }
		}

		public bool IsHidden
		{
			get { return true; }
		}
	}
}
