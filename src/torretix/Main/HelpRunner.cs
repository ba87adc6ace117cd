/*
 * Prints the program's usage text: a fixed header naming the FILENAME argument, followed by option
 * descriptions gathered from four option parsers. The parsers are injected once and are used here
 * only to write their own descriptions.
 */
using System;
using Zenranix.Common;
using Zenranix.Modeler.Utility;

namespace Zenranix.TorreTix
{
    [Service]
    internal class HelpRunner : IHelpRunner
    {
        private readonly IHelpOptionsParser helpOptionsParser;
        private readonly IServerOptionsParser serverOptionsParser;
        private readonly IJavaOptionsParser javaOptionsParser;
        private readonly IBuildOptionsParser buildOptionsParser;

        /// <summary>
        /// All four parsers are required; any null argument throws ArgumentNullException before a
        /// field is assigned.
        /// </summary>
        public HelpRunner([NotNull] IHelpOptionsParser helpOptionsParser, [NotNull] IServerOptionsParser serverOptionsParser,
            [NotNull] IJavaOptionsParser javaOptionsParser, [NotNull] IBuildOptionsParser buildOptionsParser)
        {
            if (helpOptionsParser == null) throw new ArgumentNullException(nameof(helpOptionsParser));
            if (serverOptionsParser == null) throw new ArgumentNullException(nameof(serverOptionsParser));
            if (javaOptionsParser == null) throw new ArgumentNullException(nameof(javaOptionsParser));
            if (buildOptionsParser == null) throw new ArgumentNullException(nameof(buildOptionsParser));
            this.helpOptionsParser = helpOptionsParser;
            this.serverOptionsParser = serverOptionsParser;
            this.javaOptionsParser = javaOptionsParser;
            this.buildOptionsParser = buildOptionsParser;
        }

        public void ShowHelp()
        {
            // The header is written before any option list, so the usage line and file description
            // always come first.
            Console.WriteLine("Usage: torretix [OPTIONS]+ FILENAME");
            Console.WriteLine("Build Zenranix Deployment Packages (.mda files) using the command-line.");
            Console.WriteLine("The specified FILENAME is assumed to be a Zenranix App Package (.mpr) file");
            Console.WriteLine("that is located inside an app directory.");
            Console.WriteLine();
            Console.WriteLine("Options:");
            // Each parser writes its own descriptions, and the call order fixes the section order:
            // help, server, Java, then build options.
            helpOptionsParser.OutputDescription();
            serverOptionsParser.OutputDescription();
            javaOptionsParser.OutputDescription();
            buildOptionsParser.OutputDescription();
        }
    }
}
