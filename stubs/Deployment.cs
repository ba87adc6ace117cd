// Stands in for the Zenranix Modeler, the host program that TorreTix calls: the deployment process (Java check,
// model files, the deployment workers' steps, the .mda package), Java and Gradle settings, the snapshot of the
// running app and the host's services that TorreTix hands on. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Projects.Filtering;
using Zenranix.Modeler.ProtectedModules;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Sprintr.Api;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Utility.Progress
{
    public interface IProgressInfo
    {
        bool CancellationPending { get; }
        bool Cancelled { get; set; }
        void ReportMessage(string message);
        void ReportProgress(long current, long total);
    }

    public class Step
    {
        private readonly Action<IProgressInfo> action;

        public Step(string title, Action<IProgressInfo> action)
        {
            Title = title;
            this.action = action;
        }

        public string Title { get; }

        public void Run(IProgressInfo progress) => action(progress);
    }

    public interface IProcess
    {
        IList<Step> Steps { get; }
    }

    public class Process : IProcess
    {
        public Process(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public IList<Step> Steps { get; } = new List<Step>();
    }
}

namespace Zenranix.Modeler.Utility.Processes
{
    public interface IProcessRunner
    {
        void AddAllowedPath(string path);
    }

    /// <summary>The host limits what its processes may reach; the stand-in starts no process.</summary>
    [Service]
    internal class ProcessRunner : IProcessRunner
    {
        public void AddAllowedPath(string path) { }
    }
}

namespace Zenranix.Modeler.Settings
{
    public enum JavaVersion
    {
        Java17
    }

    public interface IConfiguration { }

    /// <summary>The stand-in's builds take no settings from a configuration.</summary>
    public class Configuration : IConfiguration
    {
        public static IConfiguration GetDefaultConfiguration(IProject project) => new Configuration();
    }
}

namespace Zenranix.Modeler.Main
{
    public enum DtapEnvironment
    {
        Development,
        Test,
        Acceptance,
        Production
    }

    public interface IDevSettingsProvider
    {
        bool IsDevModeEnabled { get; }
        Option<string> ImpersonatedVersion { get; }
        Option<DtapEnvironment> OverriddenDtapEnvironment { get; }
    }

    public interface IGradleLocationService
    {
        Result DoesDirectoryContainSupportedGradle(string gradleHome);
        string FindDefaultGradleLocation();
        string GetGradleRunnerPath(string gradleHome);
    }

    /// <summary>A supported Gradle is a folder holding bin/gradle.</summary>
    [Service]
    internal class GradleLocationService : IGradleLocationService
    {
        public Result DoesDirectoryContainSupportedGradle(string gradleHome) =>
            Result.Conditional(!string.IsNullOrEmpty(gradleHome) && File.Exists(GetGradleRunnerPath(gradleHome)), $"'{gradleHome}' does not hold bin/gradle.");

        public string FindDefaultGradleLocation()
        {
            var gradleHome = Environment.GetEnvironmentVariable("GRADLE_HOME");
            return DoesDirectoryContainSupportedGradle(gradleHome).Failed ? null : gradleHome;
        }

        public string GetGradleRunnerPath(string gradleHome) => Path.Combine(gradleHome, "bin", "gradle");
    }

    public interface IApplicationRunModeProvider { }

    [Service]
    internal class ApplicationRunModeProvider : IApplicationRunModeProvider { }
}

namespace Zenranix.Modeler.Main.FileSystems
{
    public interface IFileSystemPluginRegistry { }

    [Service]
    internal class FileSystemPluginRegistry : IFileSystemPluginRegistry { }
}

namespace Zenranix.Modeler.ProtectedModules
{
    public interface IProtectedModulesUnlocker { }

    [Service]
    internal class ProtectedModulesUnlocker : IProtectedModulesUnlocker { }
}

namespace Zenranix.Modeler.Sprintr.Api
{
    public interface ISprintrProjectManager { }

    [Service]
    internal class SprintrProjectManager : ISprintrProjectManager { }
}

namespace Zenranix.Modeler.Deployment.Local.Optimizations
{
    public interface ISnapshotManager
    {
        bool Enabled { get; set; }
        IProject Project { get; set; }
        void TakeSnapshot();
        bool CalculateChanges();
        bool CanUpdateRunningProject();
    }

    /// <summary>Keeps the project's file and unit IDs as they were deployed.</summary>
    [Service]
    internal class SnapshotManager : ISnapshotManager
    {
        private string snapshotFilePath;
        private HashSet<Guid> snapshotUnitIds;

        public bool Enabled { get; set; }
        public IProject Project { get; set; }

        public void TakeSnapshot()
        {
            if (!Enabled)
                return;
            snapshotFilePath = Project.FilePath;
            snapshotUnitIds = UnitIds(Project);
        }

        public bool CalculateChanges() => snapshotUnitIds != null;

        public bool CanUpdateRunningProject() =>
            snapshotUnitIds != null && snapshotFilePath == Project.FilePath && snapshotUnitIds.SetEquals(UnitIds(Project));

        private static HashSet<Guid> UnitIds(IProject project) => ProjectUtil.BuildUnitDictionary(project).Keys.ToHashSet();
    }
}

namespace Zenranix.Modeler.Deployment
{
    public interface IJavaLocationProvider
    {
        string JavaHomeDir(JavaVersion javaVersion);
        string JavaExePath(JavaVersion javaVersion);
    }

    public interface IGradleLocationProvider
    {
        string GradleHomeDir { get; }
        string GradleExePath { get; }
        string ExtraGradleArguments { get; }
    }

    /// <summary>Adds its own step to each build; null when it has nothing to do.</summary>
    public interface IDeploymentWorker
    {
        Step CreateStep(IProject project);
    }

    public class DeploymentException : Exception
    {
        public DeploymentException(string message, string details) : base(message)
        {
            Details = details;
        }

        public string Details { get; }
    }

    public class DeploymentCheckException : Exception
    {
        public DeploymentCheckException(string message, string details, IEnumerable<Common.IProblemInfo> problems) : base(message)
        {
            Details = details;
            Problems = problems;
        }

        public string Details { get; }
        public IEnumerable<Common.IProblemInfo> Problems { get; }

        public string GetErrorsText() => string.Join(Environment.NewLine, Problems);
    }

    public interface IDeploymentProcessBuilder
    {
        void AddRunSteps(Process process, IProject project, IConfiguration configuration, bool canUpdateRunningApp, bool generateFullJavaDebugInfo);
        void AddPackageSteps(Process process, IProject project, string mdaFilePath, bool generateFullJavaDebugInfo);
    }

    public class DeploymentProcessBuilder : IDeploymentProcessBuilder
    {
        private readonly IJavaLocationProvider javaLocationProvider;
        private readonly IGradleLocationProvider gradleLocationProvider;
        private readonly IEnumerable<IDeploymentWorker> deploymentWorkers;

        public DeploymentProcessBuilder(IJavaLocationProvider javaLocationProvider, IGradleLocationProvider gradleLocationProvider,
            IEnumerable<IDeploymentWorker> deploymentWorkers, IFileSystemPluginRegistry fileSystemPluginRegistry,
            IProtectedModulesUnlocker protectedModulesUnlocker, IApplicationRunModeProvider applicationRunModeProvider,
            ISprintrProjectManager sprintrProjectManager)
        {
            this.javaLocationProvider = javaLocationProvider;
            this.gradleLocationProvider = gradleLocationProvider;
            this.deploymentWorkers = deploymentWorkers;
        }

        public void AddRunSteps(Process process, IProject project, IConfiguration configuration, bool canUpdateRunningApp, bool generateFullJavaDebugInfo)
        {
            AddDeploymentSteps(process, project, generateFullJavaDebugInfo);
        }

        public void AddPackageSteps(Process process, IProject project, string mdaFilePath, bool generateFullJavaDebugInfo)
        {
            AddDeploymentSteps(process, project, generateFullJavaDebugInfo);
            process.Steps.Add(new Step("Creating deployment package", progress =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mdaFilePath));
                File.Delete(mdaFilePath);
                ZipFile.CreateFromDirectory(project.DeploymentDir, mdaFilePath);
                progress.ReportMessage("Deployment package written to " + mdaFilePath);
            }));
        }

        private void AddDeploymentSteps(Process process, IProject project, bool generateFullJavaDebugInfo)
        {
            process.Steps.Add(new Step("Checking Java and Gradle", progress =>
            {
                var javaExePath = javaLocationProvider.JavaExePath(JavaVersion.Java17);
                if (!File.Exists(javaExePath))
                {
                    throw new DeploymentException("The Java executable could not be found.",
                        $"Java executable '{javaExePath}' (Java home '{javaLocationProvider.JavaHomeDir(JavaVersion.Java17)}') does not exist.");
                }
                progress.ReportMessage("Java: " + javaExePath);
                progress.ReportMessage($"Gradle: {gradleLocationProvider.GradleExePath} {gradleLocationProvider.ExtraGradleArguments}".TrimEnd());
            }));
            process.Steps.Add(new Step("Writing model", progress =>
            {
                var modelDir = Path.Combine(project.DeploymentDir, "model");
                Directory.CreateDirectory(modelDir);
                File.Copy(project.FilePath, Path.Combine(modelDir, "model.mdp"), true);
                File.WriteAllText(Path.Combine(modelDir, "metadata.json"), JsonSerializer.Serialize(new
                {
                    modelVersion = project.ModelVersion,
                    modelDescription = project.ModelDescription,
                    projectName = project.SprintrProjectName,
                    fullJavaDebugInfo = generateFullJavaDebugInfo
                }, new JsonSerializerOptions { WriteIndented = true }));
            }));
            foreach (var step in deploymentWorkers.Select(w => w.CreateStep(project)).Where(s => s != null))
            {
                process.Steps.Add(step);
            }
        }
    }
}
