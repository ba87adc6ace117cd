using System.Collections.Generic;
using Mono.Options;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.CommandLine;

namespace Zenranix.TorreTix
{
    [Service]
    internal class ProcessOptionsRunnerMode : IRunnerMode
    {
        private readonly OptionSet optionSet = new OptionSet();

        /// <summary>
        /// Create a <see cref="ProcessOptionsRunnerMode"/> instance.
        /// Down-level option parsing is made available by this class so that the application is not surprised when it encounters options that
        /// it doesn't recognize itself, but rather down-level components or plugins may do so.
        /// </summary>
        public ProcessOptionsRunnerMode(IEnumerable<IOptionDefinition> optionDefinitions)
        {
            // We manage a bunch of options that other components parse later. This is so that the program does not fail if the option is unrecognized at the time this component
            // is invoked, which happens early in the program flow.
            // The downstream components are assumed to handle any application logic, so no actions are provided here. Only the parsing and removal is important.
            foreach (var optionDefinition in optionDefinitions)
            {
                // The name is used as the Mono.Options prototype. An option that takes a value
                // needs '=' in its name, or its value stays behind as an extra argument.
                optionSet.Add(optionDefinition.Name, v => { });
            }
        }

        /// <summary>
        /// 10 runs this mode before any mode with a higher weight.
        /// </summary>
        public int Weight => 10;

        public ApplicationStatus Run(IList<string> args)
        {
            List<string> extraArgs = optionSet.Parse(args);
            // Strings that Parse consumed are dropped from args, which ApplicationRunner then
            // passes to the modes after this one.
            args.RemoveAll(s => !extraArgs.Contains(s));
            return ApplicationStatus.Continue;
        }
    }
}
