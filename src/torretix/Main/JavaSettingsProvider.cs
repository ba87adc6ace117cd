/*
 * Stores the Java and Gradle settings used for building behind setter and getter pairs. Defaults
 * are set at construction, and only the Gradle home is validated before it replaces the stored
 * value.
 */
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    [Service]
    internal class JavaSettingsProvider : IJavaSettingsProvider
    {
        private readonly IGradleLocationService gradleLocationService;
        private string javaHome;
        private string javaExePath;
        private string gradleHome;
        private string extraGradleArguments;

        /// <summary>
        /// Until a setter runs, the executable is the bare name 'java', the Gradle home is whatever
        /// default location the service finds, and the Java home and extra arguments are null.
        /// </summary>
        public JavaSettingsProvider(IGradleLocationService gradleLocationService)
        {
            this.gradleLocationService = gradleLocationService;
            javaExePath = "java";
            gradleHome = gradleLocationService.FindDefaultGradleLocation();
        }

        public void SetJavaHome(string value)
        {
            javaHome = value;
        }

        public void SetJavaExePath(string value)
        {
            javaExePath = value;
        }

        /// <summary>
        /// On a failed check the BuildException is thrown before assignment, so the earlier Gradle
        /// home, such as the default, stays in place.
        /// </summary>
        public void SetGradleHome(string value)
        {
            if (gradleLocationService.DoesDirectoryContainSupportedGradle(value).Failed)
            {
                throw new BuildException($"Path '{value}' does not contain a supported Gradle installation");
            }

            gradleHome = value;
        }

        public void SetExtraGradleArguments(string value)
        {
            extraGradleArguments = value;
        }

        public string GetJavaHome()
        {
            return javaHome;
        }

        public string GetJavaExePath()
        {
            return javaExePath;
        }

        public string GetGradleHome()
        {
            return gradleHome;
        }
        public string GetExtraGradleArguments()
        {
            return extraGradleArguments;
        }
    }
}
