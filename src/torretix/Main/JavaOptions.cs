/*
 * Holds the Java and Gradle settings taken from the command line, together with the parser that
 * fills them. Check requires the Java home and executable to be given, while the Gradle home and
 * extra Gradle arguments stay optional and may remain null.
 */
using System.Collections.Generic;
using Zenranix.Common.Util;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;
using Mono.Options;

namespace Zenranix.TorreTix
{
    internal class JavaOptions : IJavaOptions, IExecutionOptions
    {
        public string JavaHomeDir { get; set; }
        public string JavaExePath { get; set; }
        public string GradleHomeDir { get; set; }
        public string ExtraGradleArguments { get; set; }

        /// <summary>
        /// Null and empty strings both fail, so '--java-home=' with no text is rejected the same as
        /// omitting it; the Java home is checked first.
        /// </summary>
        public void Check(IList<string> extraArgs)
        {
            if (string.IsNullOrEmpty(JavaHomeDir))
                throw new OptionConfigurationException("Java Home directory is not specified.");
            if (string.IsNullOrEmpty(JavaExePath))
                throw new OptionConfigurationException("Java executable is not specified.");
        }
    }

    [Service]
    internal class JavaOptionsParser : OptionsParserBase<IJavaOptions, JavaOptions>, IJavaOptionsParser
    {
        protected override OptionSet CreateOptionSet(JavaOptions options)
        {
            OptionSet optionSet = new OptionSet();
            // A trailing '=' makes each of these options require a value, which the action stores
            // verbatim without any path checks.
            optionSet.Add("java-home=", "the Java home {DIRECTORY} that is used for building.", v => { options.JavaHomeDir = v; });
            optionSet.Add("java-exe-path=", "the Java executable {FILENAME} that is used for building.", v => { options.JavaExePath = v; });
            optionSet.Add("gradle-home=", "the Gradle home {DIRECTORY}.", v => { options.GradleHomeDir = v; });
            optionSet.Add("extra-gradle-arguments=", "extra arguments that are added to the Gradle process.", v => { options.ExtraGradleArguments = v; });
            return optionSet;
        }
    }
}
