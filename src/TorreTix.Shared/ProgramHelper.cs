using System;
using System.Reflection;
using Zenranix.TorreTix;

namespace Zenranix.CommandLine.Shared
{
    internal static class ProgramHelper
    {
        /// <summary>
        ///   Resolves <typeparamref name="T"/> from the application's container and runs it.
        /// </summary>
        /// <returns>The result of <paramref name="run"/>, or the unknown error status when an exception escapes.</returns>
        public static int InitializeAndRun<T>(Func<T, int> run, Assembly[] assemblies)
        {
            try
            {
                return run(ApplicationContainerFactory.GetInstance().Resolve<T>());
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERROR: " + (exception is TypeInitializationException ? exception.InnerException : exception).Message);
                return (int)ApplicationStatus.ErrorUnknownError;
            }
        }
    }
}
