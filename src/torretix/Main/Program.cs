/*
 * Entry point that sets up localization, prints a banner with the version, and then hands the
 * arguments to the application runner, returning its status as the process exit code.
 */
using System;
using System.Reflection;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;
using SysCon = System.Console;

// ReSharper disable InconsistentNaming

namespace Zenranix.TorreTix
{
    /// <summary>
    ///   The torretix program class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// ASCII-art banner written to the console at startup.
        /// </summary>
        private const string LOGO = @"
   __  __      ____        _ _     _
  |  \/  |    |  _ \      (_) |   | |
  | \  / |_  _| |_) |_   _ _| | __| |
  | |\/| \ \/ /  _ <| | | | | |/ _` |
  | |  | |>  <| |_) | |_| | | | (_| |
  |_|  |_/_/\_\____/ \__,_|_|_|\__,_|";

        /// <summary>
        ///   The program entry point.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            // Set before any other work, so later localized text comes from this provider.
            Localizations.UseCustomLocalizationProvider(new OriginalTextProvider());

            SysCon.WriteLine(LOGO);
            SysCon.WriteLine();
            SysCon.WriteLine("   v" + ModelerVersion.GetVersionWithBuildNumber());
            SysCon.WriteLine();

            // The callback casts the runner's ApplicationStatus to int, so the enum's numeric
            // value becomes the exit code.
            return ProgramHelper.InitializeAndRun<IApplicationRunner>(a => (int)a.Run(args), Array.Empty<Assembly>());
        }
    }
}
