/*
 * Runs the tool as an HTTP server when the parsed command-line options ask for it, and otherwise
 * returns Continue. Run parses the arguments, checks them, and starts the server at the given
 * address only when Serve is set. A normal return maps to ErrorSuccess, and any exception is
 * printed and maps to ErrorServeError.
 */
using System;
using System.Collections.Generic;
using Zenranix.Common;
using Zenranix.CommandLine.Shared.Options;
using Zenranix.Modeler.Utility;
using Zenranix.TorreTix.HttpServer;

namespace Zenranix.TorreTix
{
    [Service]
    internal class ServerRunnerMode : IRunnerMode
    {
        private readonly IServerOptionsParser serverOptionsParser;
        private readonly IHttpServer httpServer;

        public ServerRunnerMode([NotNull] IServerOptionsParser serverOptionsParser, [NotNull] IHttpServer httpServer)
        {
            // validate callers
            if (serverOptionsParser == null) throw new ArgumentNullException("serverOptionsParser");
            if (httpServer == null) throw new ArgumentNullException("httpServer");

            this.serverOptionsParser = serverOptionsParser;
            this.httpServer = httpServer;
        }

        public int Weight => 100;

        public ApplicationStatus Run(IList<string> args)
        {
            // A failed parse gives null here, which falls through to Continue without checking or
            // serving.
            var serverOptions = serverOptionsParser.Parse(args).ValueOrDefault();
            if (serverOptions != null)
            {
                serverOptions.Check(args);
                if (serverOptions.Serve)
                {
                    try
                    {
                        Console.WriteLine("Initializing HTTP Server at " + serverOptions.Address);
                        // ErrorSuccess is returned only after this call comes back without
                        // throwing.
                        httpServer.Run(serverOptions.Address);
                        return ApplicationStatus.ErrorSuccess;
                    }
                    catch (Exception ex)
                    {
                        // Formatting the exception prints its type, message and stack trace.
                        Console.WriteLine("ERROR: {0}", ex);
                        Console.WriteLine("FAILED TO START SERVER");
                        return ApplicationStatus.ErrorServeError;
                    }
                }
            }
            return ApplicationStatus.Continue;
        }
    }
}
