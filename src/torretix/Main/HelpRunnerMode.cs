/*
 * A runner mode that parses the arguments for the help flag. When the flag is set it prints usage
 * and reports ApplicationStatus.ErrorSuccess; otherwise it returns Continue so processing goes on.
 */
using System;
using System.Collections.Generic;
using Zenranix.Common;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    [Service]
    internal class HelpRunnerMode : IRunnerMode
    {
        private readonly IHelpOptionsParser helpOptionsParser;
        private readonly IHelpRunner helpRunner;

        public HelpRunnerMode([NotNull] IHelpRunner helpRunner, [NotNull] IHelpOptionsParser helpOptionsParser)
        {
            if (helpRunner == null) throw new ArgumentNullException(nameof(helpRunner));
            if (helpOptionsParser == null) throw new ArgumentNullException(nameof(helpOptionsParser));
            this.helpRunner = helpRunner;
            this.helpOptionsParser = helpOptionsParser;
        }

        /// <summary>
        /// Weight 0, the lowest of the runner mode weights in this code; the others use 10 and 50.
        /// </summary>
        public int Weight => 0;

        public ApplicationStatus Run(IList<string> args)
        {
            Option<IHelpOptions> help = helpOptionsParser.Parse(args);
            
            // A parse with no value is treated like an absent flag, giving Continue rather than an
            // error.
            if (help.HasValue && help.Value.ShowHelp)
            {
                helpRunner.ShowHelp();
                return ApplicationStatus.ErrorSuccess;
            }
            else
            {
                return ApplicationStatus.Continue;
            }
        }
    }
}
