/*
 * Exposes the Java home and executable paths configured in the Java settings. At construction it
 * adds the Java home to the process runner's allowed paths.
 */
using System;
using System.Linq;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Utility.Processes;

namespace Zenranix.TorreTix
{
    /// <summary>
    /// This class returns the Java distribution locations from the configured Java settings.
    /// No Java distribution fallback is stored.
    /// </summary>
    internal class JavaLocationProvider : IJavaLocationProvider
    {
        private readonly IJavaSettingsProvider settingsProvider;

        public JavaLocationProvider([Common.NotNull] IJavaSettingsProvider settingsProvider, [Common.NotNull] IProcessRunner processRunner)
        {
            if (settingsProvider == null) throw new ArgumentNullException(nameof(settingsProvider));
            if (processRunner == null) throw new ArgumentNullException(nameof(processRunner));

            this.settingsProvider = settingsProvider;

            // The home is requested for Java17 here, but the lookup returns the same configured
            // home for any version.
            processRunner.AddAllowedPath(JavaHomeDir(JavaVersion.Java17));
        }

        public string JavaHomeDir(JavaVersion javaVersion)
        {
            return settingsProvider.GetJavaHome();
        }

        /// <summary>
        /// As with JavaHomeDir, the version argument does not change the result, and the path comes
        /// straight from settings.
        /// </summary>
        public string JavaExePath(JavaVersion javaVersion)
        {
            return settingsProvider.GetJavaExePath();
        }
    }
}
