// Stands in for the Zenranix Modeler, the host program that TorreTix calls: attributes, options, results,
// logging, command line, version, container and plug-in loading. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.DIContainer;

namespace Zenranix.Common
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }
}

namespace Zenranix.Common.Util
{
    public static class StringUtil
    {
        public static string CommasAnd(this IEnumerable<string> values, string lastSeparator = " and ")
        {
            var list = values.ToList();
            return list.Count < 2 ? string.Concat(list) : string.Join(", ", list.Take(list.Count - 1)) + lastSeparator + list[^1];
        }
    }

    public static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>() where T : struct, Enum => Enum.GetValues<T>();
    }
}

namespace Zenranix.Modeler.Utility
{
    /// <summary>Registers the class in the container under its own type and every interface that it implements.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    /// <summary>Marks an interface of which all implementations are wanted (as IEnumerable).</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class RegisterAllAttribute : Attribute { }

    public readonly struct Option<T>
    {
        private readonly T value;

        internal Option(T value)
        {
            this.value = value;
            HasValue = true;
        }

        public bool HasValue { get; }
        public T Value => HasValue ? value : throw new InvalidOperationException("The option has no value.");
    }

    public static class Option
    {
        public static Option<T> Empty<T>() => default;
        public static Option<T> New<T>(T value) => new Option<T>(value);
    }

    public static class OptionUtil
    {
        public static T ValueOrDefault<T>(this Option<T> option) => option.HasValue ? option.Value : default;
    }

    public class Result
    {
        protected Result(string errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        public bool Failed => ErrorMessage != null;
        public string ErrorMessage { get; }
        public Exception Exception { get; }

        public static Result Success() => new Result(null, null);
        public static Result Failure(string errorMessage, Exception exception = null) => new Result(errorMessage ?? "", exception);
        public static Result Conditional(bool condition, string errorMessage) => condition ? Success() : Failure(errorMessage);
    }

    public class Result<T> : Result
    {
        public Result(T value) : base(null, null)
        {
            Value = value;
        }

        public Result(string errorMessage, Exception exception) : base(errorMessage ?? "", exception) { }

        public T Value { get; }
    }

    public static class ObjectUtil
    {
        public static T ThrowIfNull<T>(T value) where T : class => value ?? throw new ArgumentNullException(nameof(value));
    }

    public static class EnumerableUtil
    {
        public static string NewlineSeparated(this IEnumerable<string> lines) => string.Join(Environment.NewLine, lines);

        public static void RemoveAll<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                    list.RemoveAt(i);
            }
        }
    }

    public interface IFileSystem
    {
        void AddAllowedPath(string path);
        void RemoveAllowedPath(string path);
        void WriteAllText(string path, string contents);
    }

    /// <summary>The host limits where it writes; the stand-in writes anywhere.</summary>
    [Service]
    internal class FileSystem : IFileSystem
    {
        public void AddAllowedPath(string path) { }
        public void RemoveAllowedPath(string path) { }
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    }
}

namespace Zenranix.Modeler.Utility.Logging
{
    public interface ILogger
    {
        void Trace(string message, params object[] args);
        void Debug(string message, params object[] args);
        void Error(string message);
        void FatalException(string message, Exception exception);
    }

    public static class LogManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            var type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new Logger(NLog.LogManager.GetLogger(type?.FullName ?? "TorreTix"));
        }
    }

    internal class Logger : ILogger
    {
        private readonly NLog.Logger logger;

        public Logger(NLog.Logger logger)
        {
            this.logger = logger;
        }

        public void Trace(string message, params object[] args) => logger.Trace(message, args);
        public void Debug(string message, params object[] args) => logger.Debug(message, args);
        public void Error(string message) => logger.Error(message);
        public void FatalException(string message, Exception exception) => logger.Fatal(exception, message);
    }

    public static class LoggerUtil
    {
        public static void Error(ILogger logger, string message) => logger.Error(message);
        public static void Debug(ILogger logger, string message) => logger.Debug(message);
    }
}

namespace Zenranix.Modeler.Utility.CommandLine
{
    public interface IOptionDefinition
    {
        string Name { get; }
        string Description { get; }
        bool TakesValue { get; }
        bool IsHidden { get; }
    }

    public interface IOptionProvider
    {
        CommandLineOptions Options { get; }
    }

    public class CommandLineOptions
    {
        private readonly IList<string> args;

        public CommandLineOptions(IList<string> args)
        {
            this.args = args;
        }

        /// <summary>The value given as --NAME=VALUE for the definition's name, or null.</summary>
        public string GetOptionValue<T>() where T : IOptionDefinition, new()
        {
            var prefix = "--" + new T().Name + "=";
            return args.LastOrDefault(a => a.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length);
        }
    }

    [Service]
    internal class OptionProvider : IOptionProvider
    {
        public CommandLineOptions Options { get; } = new CommandLineOptions(Environment.GetCommandLineArgs());
    }
}

namespace Zenranix.Modeler.Utility.Versioning
{
    public static class ModelerVersion
    {
        public static string GetVersionWithBuildNumber() => "10.24.0.1";
    }

    public interface IModelerVersionProvider
    {
        string GetVersionWithBuildNumber();
        Result CheckProjectVersion(string projectVersion);
    }

    [Service]
    internal class ModelerVersionProvider : IModelerVersionProvider
    {
        public string GetVersionWithBuildNumber() => ModelerVersion.GetVersionWithBuildNumber();

        public Result CheckProjectVersion(string projectVersion)
        {
            if (!Version.TryParse(projectVersion, out var version))
                return Result.Failure($"The project has no valid version ('{projectVersion}').");
            return Result.Conditional(version <= Version.Parse(GetVersionWithBuildNumber()),
                $"The project was made with version '{projectVersion}', which is later than version '{GetVersionWithBuildNumber()}'.");
        }
    }
}

namespace Zenranix.Modeler.Internationalization
{
    public interface ILocalizationProvider { }

    /// <summary>Leaves every text as it is written.</summary>
    public class OriginalTextProvider : ILocalizationProvider { }

    public static class Localizations
    {
        private static ILocalizationProvider provider = new OriginalTextProvider();

        public static void UseCustomLocalizationProvider(ILocalizationProvider localizationProvider) => provider = localizationProvider;

        /// <summary>A text that is not translated.</summary>
        public static string NotI18n(string text) => text;
    }
}

namespace Zenranix.Modeler.Utility.DIContainer
{
    public interface ITypesProvider
    {
        IList<Type> GetTypes();
    }

    public interface IContainer
    {
        T Resolve<T>();
    }

    public class ContainerFactory
    {
        private readonly ITypesProvider typesProvider;

        public ContainerFactory(ITypesProvider typesProvider)
        {
            this.typesProvider = typesProvider;
        }

        public IContainer CreateContainer()
        {
            var services = new ServiceCollection();
            foreach (var type in typesProvider.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(ServiceAttribute), false)))
            {
                services.AddSingleton(type);
                foreach (var contract in type.GetInterfaces())
                    services.AddSingleton(contract, provider => provider.GetRequiredService(type));
            }
            return new Container(services.BuildServiceProvider());
        }

        private class Container : IContainer
        {
            private readonly IServiceProvider provider;

            public Container(IServiceProvider provider)
            {
                this.provider = provider;
            }

            public T Resolve<T>() => provider.GetRequiredService<T>();
        }
    }
}

namespace Zenranix.Modeler.Plugins
{
    public interface IAssemblySource
    {
        IEnumerable<Assembly> GetAssemblies();
    }
}

namespace Zenranix.Modeler
{
    public static class ServiceLocator
    {
        public static IContainer Container { get; private set; }

        public static void Initialize(IContainer container) => Container = container;
    }
}
