using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zenranix.Modeler.Plugins;
using Zenranix.Modeler.Utility.Logging;

namespace Zenranix.TorreTix
{
	internal class TorreTixAssemblySource : IAssemblySource
	{
		private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
		
		public IEnumerable<Assembly> GetAssemblies()
		{
			List<Assembly> assemblies = new List<Assembly>();
			
			var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			logger.Debug("Loading assemblies from {0}.", directory);
			
			var blacklistedDlls = GetBlacklistedDlls();

			// Only the base directory itself is searched, not its subfolders.
			foreach (FileInfo file in directory.GetFiles("Zenranix.Modeler.*.dll"))
			{
				// Names are matched exactly and case-sensitively, since the set uses the default
				// string comparer.
				if (blacklistedDlls.Contains(file.Name))
				{
					logger.Trace("Skipped '{0}' as it is blacklisted.", file.Name);
					continue;
				}
				
				logger.Trace("Loading '{0}'...", file.Name);
				try
				{
					assemblies.Add(Assembly.LoadFrom(file.FullName));
				}
				catch (Exception ex)
				{
					logger.FatalException(string.Format("An exception occurred while loading '{0}'.", file.Name), ex);
					// A single load failure aborts the whole scan, so no partial list is ever
					// returned.
					throw;
				}
			}

			// Added after the scan, so this assembly is always included even if every matching
			// file is skipped.
			assemblies.Add(Assembly.GetExecutingAssembly());

			logger.Debug("Found {0} assemblies.", assemblies.Count);
			return assemblies;
		}

		private static ISet<string> GetBlacklistedDlls()
		{
			return new HashSet<string>
			{
				"Zenranix.Modeler.CloudConnector.dll",
				"Zenranix.Modeler.Integration.View.dll",
				"Zenranix.Modeler.M2EEConnector.dll",
				"Zenranix.Modeler.M2EEGui.dll",
				"Zenranix.Modeler.MergeLib.dll",
				"Zenranix.Modeler.MxIDConnector.dll",
				"Zenranix.Modeler.SprintrConnector.dll",
				"Zenranix.Modeler.Storage.dll",
				"Zenranix.Modeler.UIAutomation.dll",
				"Zenranix.Modeler.UIFramework.dll",
				"Zenranix.Modeler.Utility.Gui.dll",
				"Zenranix.Modeler.VersionControl.dll"
			};
		}
	}
}
