/*
 * Runs the registered runner modes one after another and returns the first status that is not
 * Continue. Modes run in ascending Weight order, and every mode receives the same argument list.
 * If all modes return Continue, the result is ErrorSuccess. An OptionConfigurationException from
 * any mode prints the error and the help text, then yields ErrorParsingOptions. Before any of
 * this, the constructor may raise NLog's levels from the log-level option.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zenranix.Modeler.Utility;
using Zenranix.Common;
using Zenranix.Modeler.Utility.CommandLine;
using NLog;
using Zenranix.Modeler.Utility.Logging;
using Zenranix.CommandLine.Shared.Options;

namespace Zenranix.TorreTix
{
	[Service]
	internal class ApplicationRunner : IApplicationRunner
	{
		private readonly IEnumerable<IRunnerMode> runnerModes;
		private readonly IHelpRunner helpRunner;

		public ApplicationRunner([NotNull] IEnumerable<IRunnerMode> runnerModes, [NotNull] IHelpRunner helpRunner, IOptionProvider optionProvider)
		{
			this.runnerModes = runnerModes;
			this.helpRunner = helpRunner;

			//configure logging
			string logLevelStr = optionProvider.Options.GetOptionValue<LogLevelOptionDefinition>();

			// If the log-level option is absent or empty, the existing NLog configuration is left
			// untouched.
			if (!string.IsNullOrEmpty(logLevelStr))
			{
				LogLevel logLevel = LogLevel.FromString(logLevelStr);
				ConfigureNLog(logLevel);
			}
		}

		public ApplicationStatus Run(IEnumerable<string> args)
		{
			// The arguments are materialized once, so every mode gets the same list and the
			// caller's sequence is enumerated only once.
			var argList = args.ToList();

			// LINQ OrderBy is stable, so modes with equal Weight keep their registration order;
			// lower weights run first.
			var orderedRunnerModes = runnerModes.OrderBy(r => r.Weight);

			try
			{
				foreach (var runnerMode in orderedRunnerModes)
				{
					ApplicationStatus result = runnerMode.Run(argList);

					//break to return result if we want to stop executing
					if (result != ApplicationStatus.Continue)
					{
						return result;
					}
					//continue execution otherwise
				}
			}
			catch (OptionConfigurationException exception)
			{
				// Only option configuration errors are handled here; any other exception
				// propagates out of Run.
				System.Console.WriteLine("ERROR: " + exception.Message);
				helpRunner.ShowHelp();
				return ApplicationStatus.ErrorParsingOptions;
			}

			return ApplicationStatus.ErrorSuccess;
		}

		/// <summary>
		/// Each rule enables the inclusive range from the given level up to Fatal; for example,
		/// Warn enables Warn, Error and Fatal.
		/// </summary>
		private static void ConfigureNLog(LogLevel specifiedLevel)
		{
			//find all logging rules
			foreach (var rule in NLog.LogManager.Configuration.LoggingRules)
			{
				//enable logging levels, and disable everything below 
				rule.EnableLoggingForLevels(specifiedLevel, LogLevel.Fatal);
			}
			// Without this call, loggers that already exist would keep their old level settings.
			NLog.LogManager.ReconfigExistingLoggers();
		}
	}
}
