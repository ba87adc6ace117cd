/*
 * Supplies the Gradle home, runner path and extra arguments from the Java settings. Construction
 * fails when no Gradle home is configured, and otherwise registers that home with the process
 * runner as an allowed path. Every property reads the settings again on each access.
 */
using System;
using Zenranix.Common;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Utility.Processes;
using IGradleLocationProvider = Zenranix.Modeler.Deployment.IGradleLocationProvider;

namespace Zenranix.TorreTix
{
    internal class GradleLocationProvider : IGradleLocationProvider
    {
        private readonly IJavaSettingsProvider settingsProvider;
        private readonly IGradleLocationService gradleLocationService;

        public GradleLocationProvider([NotNull] IJavaSettingsProvider settingsProvider, [NotNull] IProcessRunner processRunner,
            [NotNull] IGradleLocationService gradleLocationService)
        {
            if (processRunner == null) throw new ArgumentNullException(nameof(processRunner));

            // The settings must be assigned before the GradleHomeDir check below, because that
            // property reads through this field.
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            this.gradleLocationService = gradleLocationService ?? throw new ArgumentNullException(nameof(gradleLocationService));

            if (string.IsNullOrEmpty(GradleHomeDir))
                throw new BuildException("No supported Gradle installation found");
            
            processRunner.AddAllowedPath(GradleHomeDir);
        }

        public string GradleHomeDir => settingsProvider.GetGradleHome();
        /// <summary>
        /// An empty home gives an empty path without asking the location service.
        /// </summary>
        public string GradleExePath => string.IsNullOrEmpty(GradleHomeDir) ? "" : gradleLocationService.GetGradleRunnerPath(GradleHomeDir);
        public string ExtraGradleArguments => settingsProvider.GetExtraGradleArguments();
    }
}
