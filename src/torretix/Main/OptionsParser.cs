/*
 * Turns torretix command-line arguments into a BuildOptions object using an NDesk.Options option
 * set. Each option registers a callback that writes its value into BuildOptions, so BuildOptions
 * reflects the arguments only after Parse has run. Parse keeps the arguments that no option
 * claimed, exposed through Extra, and reports option errors on the console instead of throwing
 * them.
 */
using System;
using System.Collections.Generic;
using Zenranix.Modeler.Utility;
using NDesk.Options;
using Environment = System.Environment;

namespace Zenranix.TorreTix
{
    class OptionsParser
    {
        public const string LOOSE_VERSION_CHECK_OPTION = "loose-version-check";
        private readonly OptionSet options;
        private readonly IEnumerable<string> args;
        /// <summary>
        /// This is null until Parse succeeds, so Extra should be read only after a successful
        /// Parse.
        /// </summary>
        private List<string> extra;

        public OptionsParser(IEnumerable<string> args)
        {
            // The callbacks reach BuildOptions only when Parse invokes them, so creating it after
            // the option set does no harm.
            options = CreateOptions();
            this.args = args;
            BuildOptions = new BuildOptions();
        }

        public BuildOptions BuildOptions { get; }

        private OptionSet CreateOptions()
        {
            var set = new OptionSet();
            set.Add("h|help", "show this message and exit.", v => ShowHelp = v != null);
            set.Add("target=",
                    "the target of this build: 'package' or 'deploy'." + Environment.NewLine + "the default is 'package'.",
                    v => BuildOptions.Target = ParseBuildTarget(v));
            // A trailing "=" means the option needs a value, and "|" separates aliases, so -o and
            // --output set the same field.
            set.Add("o|output=",
                    "the {FILENAME} of the MDA file to create (only for target 'package')." + Environment.NewLine +
                    "the default is 'out.mda' in the current directory.", v => BuildOptions.MdaFilePath = v);
            set.Add("java-home=", "the Java home {DIRECTORY} that is used for running Ant.", v => BuildOptions.JavaHomeDir = v);
            set.Add("java-exe-path=", "the Java executable {FILENAME} that is used for running Ant.", v => BuildOptions.JavaExePath = v);
            set.Add("model-version=", "the model {VERSION} that is embedded in the deployment package.", v => BuildOptions.ModelVersion = v);
            set.Add("model-description=", "the model {DESCRIPTION} that is embedded in the deployment package.",
                    v => BuildOptions.ModelDescription = v);
            set.Add("project-name=", "the project {NAME} that is registered in the Zenranix Runtime.", v => BuildOptions.ProjectName = v);
            // With no "=", this is a flag. Its callback ignores the value and always sets true.
            set.Add(LOOSE_VERSION_CHECK_OPTION, "use less strict version check, i.e., allow conversion from earlier versions.", v => BuildOptions.UseLooseVersionCheck = true);
            set.Add("write-errors=", "write all errors, warnings and deprecations in the project to {FILENAME}, in JSON format." + Environment.NewLine + "the file is only written if the project has errors.", v => BuildOptions.ProblemsJsonFileName = v);
            return set;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. For example, "Deploy" throws an OptionException,
        /// which Parse catches and reports.
        /// </summary>
        private static BuildTarget ParseBuildTarget(string target)
        {
            switch (target)
            {
                case "package":
                    return BuildTarget.Package;
                case "deploy":
                    return BuildTarget.Deploy;
                default:
                    throw new OptionException(string.Format("Invalid target '{0}'. Use either 'package' or 'deploy'.", target),
                                              "target");
            }
        }

        public bool ShowHelp { get; private set; }

        public ReadOnlyList<string> Extra
        {
            get { return extra.ReadOnly(); }
        }

        /// <summary>
        /// On an OptionException it prints the message and a hint to use --help, then returns
        /// false. Other exceptions propagate.
        /// </summary>
        public bool Parse()
        {
            try
            {
                extra = options.Parse(args);
                return true;
            }
            catch (OptionException e)
            {
                Console.Write("torretix: ");
                Console.WriteLine(e.Message);
                Console.WriteLine("Try `torretix --help' for more information.");
                return false;
            }
        }

        public void WriteOptionDescriptions()
        {
            // Prints each option with its description; the braced words such as {FILENAME} name
            // the value placeholders.
            options.WriteOptionDescriptions(Console.Out);
        }
    }
}
