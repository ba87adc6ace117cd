/*
 * Runner mode with weight 50 that copies the parsed Java options into the shared settings
 * provider. It validates them first, so a missing Java home or executable stops the run with an
 * OptionConfigurationException.
 */
using System;
using System.Collections.Generic;
using Zenranix.Common;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    [Service]
    internal class ProcessJavaSettingsRunnerMode : IRunnerMode
    {
        private readonly IJavaOptionsParser parser;
        private readonly IJavaSettingsProvider provider;

        public ProcessJavaSettingsRunnerMode([NotNull] IJavaOptionsParser parser, [NotNull] IJavaSettingsProvider provider)
        {
            if (parser == null) throw new ArgumentNullException(nameof(parser));
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            this.parser = parser;
            this.provider = provider;
        }

        public int Weight => 50;

        public ApplicationStatus Run(IList<string> args)
        {
            // ValueOrDefault turns a parse with no value into null, which is rejected below.
            IJavaOptions options = parser.Parse(args).ValueOrDefault();
            if (options == null)
            {
                throw new OptionConfigurationException("Java options are not specified.");
            }

            options.Check(args);

            provider.SetJavaHome(options.JavaHomeDir);
            provider.SetJavaExePath(options.JavaExePath);

            // A null Gradle home keeps the provider's default location; a given one may throw
            // BuildException if it holds no supported Gradle.
            if (options.GradleHomeDir != null)
            {
                provider.SetGradleHome(options.GradleHomeDir);
            }

            // Null becomes an empty string, so the provider never receives null extra arguments
            // from here.
            provider.SetExtraGradleArguments(options.ExtraGradleArguments ?? string.Empty);

            return ApplicationStatus.Continue;
        }
    }
}
