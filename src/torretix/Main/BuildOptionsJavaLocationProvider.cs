/*
 * Adapts BuildOptions to IJavaLocationProvider, so the Java home directory and executable path
 * given on the command line reach the deployment code.
 */
using System;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    class BuildOptionsJavaLocationProvider : IJavaLocationProvider
    {
        private readonly BuildOptions buildOptions;

        public BuildOptionsJavaLocationProvider([NotNull] BuildOptions buildOptions)
        {
            if (buildOptions == null)
                throw new ArgumentNullException("buildOptions");
            this.buildOptions = buildOptions;
        }

        /// <summary>
        /// Each read goes to the same BuildOptions instance, so later changes to it are seen.
        /// </summary>
        public string JavaHomeDir
        {
            get { return buildOptions.JavaHomeDir; }
        }

        public string JavaExePath
        {
            get { return buildOptions.JavaExePath; }
        }
    }
}
