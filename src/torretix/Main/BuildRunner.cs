/*
 * Performs a single build. It normalizes the project path, loads the project and copies option
 * values onto it. Then it either writes an SBOM, or assembles and runs a package or deploy
 * process. A monitor on buildLock allows one build at a time; a concurrent call returns Canceled
 * immediately instead of waiting. Each folder the build must use is added to the file system's
 * allowed paths and recorded in a list, so the finally block in Execute removes every one of them
 * again.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Core.Gui;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Deployment.Local.Optimizations;
using Zenranix.Modeler.Governance.Deployment;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.ProtectedModules;
using Zenranix.Modeler.Settings;
using Zenranix.Modeler.Sprintr.Api;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Logging;
using Zenranix.Modeler.Utility.Processes;
using Zenranix.Modeler.Utility.Progress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zenranix.TorreTix;

[Service]
internal class BuildRunner : IBuildRunner 
{
	/// <summary>
	/// With zero, TryEnter checks the lock once and never blocks.
	/// </summary>
	private const int WAIT_TIMEOUT = 0;

	private static readonly ILogger logger = Modeler.Utility.Logging.LogManager.GetCurrentClassLogger();

	private readonly IProjectLoader projectLoader;
	private readonly ISnapshotManager snapshotManager;
	private readonly IFileSystem fileSystem;
	private readonly ITerminal terminal;
	private readonly ISbomGenerationProvider sbomGenerationProvider;
	private readonly ISbomGenerationOptions sbomGenerationOptions;

	/// <summary>
	/// Dedicated private lock object, used only by Execute.
	/// </summary>
	private readonly object buildLock = new object();
	/// <summary>
	/// Lazy, so the Java and Gradle location providers are only built when a package or deploy
	/// target reaches RunBuildTarget, not for SBOM-only builds.
	/// </summary>
	private readonly Lazy<DeploymentProcessBuilder> deploymentProcessBuilder;
	
	public BuildRunner(IProjectLoader projectLoader, IJavaSettingsProvider javaSettings, 
		ISnapshotManager snapshotManager, IFileSystem fileSystem, ITerminal terminal,
		IProcessRunner processRunner, Zenranix.Modeler.Main.IGradleLocationService gradleLocationService,
		IEnumerable<IDeploymentWorker> deploymentWorkers, IFileSystemPluginRegistry fileSystemPluginRegistry,
		IProtectedModulesUnlocker protectedModulesUnlocker, IApplicationRunModeProvider applicationRunModeProvider,
		ISprintrProjectManager sprintrProjectManager, ISbomGenerationProvider sbomGenerationProvider, ISbomGenerationOptions sbomGenerationOptions)
	{
		this.projectLoader = projectLoader;

		this.snapshotManager = snapshotManager;
		this.fileSystem = fileSystem;
		this.terminal = terminal;
		this.sbomGenerationProvider = sbomGenerationProvider;
		this.sbomGenerationOptions = sbomGenerationOptions;
		this.deploymentProcessBuilder = new Lazy<DeploymentProcessBuilder>(() => 
			CreateDeploymentProcessBuilder(javaSettings, processRunner, gradleLocationService, deploymentWorkers, fileSystemPluginRegistry, protectedModulesUnlocker, applicationRunModeProvider, sprintrProjectManager));
		// Snapshot tracking is switched on once for the runner's lifetime, before any build calls
		// CalculateChanges or TakeSnapshot.
		this.snapshotManager.Enabled = true;
	}

	private static DeploymentProcessBuilder CreateDeploymentProcessBuilder(IJavaSettingsProvider javaSettings, IProcessRunner processRunner, IGradleLocationService gradleLocationService, IEnumerable<IDeploymentWorker> deploymentWorkers, IFileSystemPluginRegistry fileSystemPluginRegistry, IProtectedModulesUnlocker protectedModulesUnlocker, IApplicationRunModeProvider applicationRunModeProvider, ISprintrProjectManager sprintrProjectManager)
	{
		// Both providers share the same Java settings and process runner, and Gradle lookup also
		// uses the location service.
		var javaLocationProvider = new JavaLocationProvider(javaSettings, processRunner);
		var gradleLocationProvider = new GradleLocationProvider(javaSettings, processRunner, gradleLocationService);
		return new DeploymentProcessBuilder(javaLocationProvider, gradleLocationProvider, deploymentWorkers, fileSystemPluginRegistry, protectedModulesUnlocker, applicationRunModeProvider, sprintrProjectManager);
	}

	public ExecutionStatus Execute(IBuildOptions options)
	{
		// Every folder added to the allowed paths must also be appended here, so the finally block
		// can remove it.
		var allowedLocations = new List<string>();
		// If another build holds the lock, this returns without loading anything or touching the
		// allowed paths.
		if (!Monitor.TryEnter(this.buildLock, WAIT_TIMEOUT))
		{
			// another deployment is running
			return ExecutionStatus.Canceled;
		}

		try
		{
			// Relative paths resolve against the current directory; for example, App.mpr run from
			// C:\work becomes C:\work\App.mpr.
			var projectFilePath = BuildUtil.NormalizePath(options.ProjectFilePath, "project file");

			System.Console.WriteLine($"Starting build for Zenranix Project file: {projectFilePath}");

			// For a root path such as C:\, GetDirectoryName returns null, and that null goes to
			// ThrowIfNull instead of AddAllowedPath.
			var projectFilePathFolder = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(projectFilePath));
			// Registered before Load, so the project's folder is already among the allowed paths
			// while the project is read and built.
			this.fileSystem.AddAllowedPath(projectFilePathFolder);
			allowedLocations.Add(projectFilePathFolder);

			WriteOptions(options);

			System.Console.WriteLine("Reading project file...");
			IProject project = this.projectLoader.Load(projectFilePath, options.UseLooseVersionCheck, options.ForceFullDeployment);
			// The snapshot manager needs the loaded project before CalculateChanges and
			// TakeSnapshot run later.
			this.snapshotManager.Project = project;

			// Must follow Load, because it writes onto the loaded project instance.
			PopulateProjectOptions(project, options);

			// The SBOM target never touches the lazy process builder, and it takes no snapshot.
			return options.Target == BuildTarget.SBOM
				? GenerateSbom(project, options)
				: RunBuildTarget(project, options, allowedLocations);
		}
		finally
		{
			// This runs even if loading or building throws, so no allowed path outlives the build;
			// the lock is released last.
			foreach (var allowedLocation in allowedLocations)
			{
				this.fileSystem.RemoveAllowedPath(allowedLocation);
			}
			Monitor.Exit(this.buildLock);
		}
	}

	/// <summary>
	/// Lists the build target and any options that were set. Output paths are shown only for
	/// package and sbom, since Check rejects an output path for deploy.
	/// </summary>
	private static void WriteOptions(IBuildOptions options)
	{
		var parts = new List<string> {
			$" * Build target: {options.Target}" };
		if(options.OutputFilePath != null)
		{
			if(options.Target == BuildTarget.Package)
			{
				parts.Add($" * Deployment package file: {options.OutputFilePath}");
			} else if(options.Target == BuildTarget.SBOM)
			{
				parts.Add($" * SBOM output file: {options.OutputFilePath}");
			}
		}
		if (options.ModelVersion != null)
			parts.Add($" * Model version: {options.ModelVersion}");
		if (options.ModelDescription != null)
			parts.Add($" * Model description: {options.ModelDescription}");
		if (options.ProjectName != null)
			parts.Add($" * Project name: {options.ProjectName}");
		if (options.Target != BuildTarget.SBOM && options.GenerateSbom)
		{
			parts.Add(" * Generating software bill of materials (SBOM)");
			if(options.Target == BuildTarget.Package && !string.IsNullOrEmpty(options.ForceSbomOutputPath))
			{
				parts.Add("   !! SBOM output path given, SBOM will not be included in package");
			}
		}
			
		if (parts.Count != 0)
		{
			System.Console.WriteLine("Using the following options:");
			System.Console.WriteLine(EnumerableUtil.NewlineSeparated(parts));
		}
	}

	/// <summary>
	/// Reached only for targets other than SBOM. The default arm handles any remaining value
	/// besides Package and Deploy, and it returns before running anything or taking a snapshot.
	/// </summary>
	private ExecutionStatus RunBuildTarget(IProject project, IBuildOptions options, List<string> allowedLocations)
	{
		var process = new Process("Build");
		var canUpdateRunningApp = false;

		// The SBOM settings are written to the shared options object before the steps are added
		// and the process runs.
		if(options.GenerateSbom)
		{
			sbomGenerationOptions.GenerateSbomOnBuild = true;
		}

		if (!string.IsNullOrEmpty(options.ForceSbomOutputPath))
		{
			sbomGenerationOptions.ForceOutputPath = options.ForceSbomOutputPath;
		}

		switch (options.Target)
		{
			case BuildTarget.Package:
				System.Console.WriteLine("Building and packaging project...");
				this.AddPackageSteps(project, options, allowedLocations, this.deploymentProcessBuilder.Value, process);
				break;

			case BuildTarget.Deploy:
				System.Console.WriteLine("Building project...");
				canUpdateRunningApp = this.AddDeploymentSteps(project, options, process, this.deploymentProcessBuilder.Value);
				break;

			default:
				LoggerUtil.Error(logger, $"Unrecognized build target: {options.Target}");
				return ExecutionStatus.Canceled;
		}

		// Runs the assembled steps and reports progress through the terminal.
		new global::Zenranix.CommandLine.Shared.Progress.ProcessRunner(process, this.terminal).Run();

		//we use the runtime snapshot to calculate changes whether we can do an update
		//therefore, torretix always writes the runtime snapshot
		this.snapshotManager.TakeSnapshot();

		// Package builds always report a restart as required, because canUpdateRunningApp stays
		// false for them.
		return canUpdateRunningApp
			? ExecutionStatus.FinishedNoRestartRequired
			: ExecutionStatus.FinishedRestartRequired;
	}

	private bool AddDeploymentSteps(IProject project, IBuildOptions options, Process process, IDeploymentProcessBuilder processBuilder)
	{
		LoggerUtil.Debug(logger, $"Determining whether updating the running project is possible.");
		// && short-circuits, so CanUpdateRunningProject is only asked when CalculateChanges
		// returns true.
		bool canUpdateRunningApp = this.snapshotManager.CalculateChanges() && this.snapshotManager.CanUpdateRunningProject();
		if (canUpdateRunningApp)
		{
			System.Console.WriteLine(" * Only performing deployment steps for updating the running application");
		}

		IConfiguration configuration = Configuration.GetDefaultConfiguration(project);
		// The update flag goes to the builder, which chooses between the full deployment steps and
		// the update-only steps.
		processBuilder.AddRunSteps(process, project, configuration, canUpdateRunningApp, options.GenerateFullJavaDebugInfo);

		return canUpdateRunningApp;
	}

	private void AddPackageSteps(IProject project, IBuildOptions options, List<string> allowedLocations, IDeploymentProcessBuilder processBuilder, Process process)
	{
		// Without --output, the package is out.mda in the current directory; for example, from
		// C:\work it becomes C:\work\out.mda. Its folder is allowed and recorded, so Execute's
		// finally removes it.
		var normalizedMdaFile = BuildUtil.NormalizePath(options.OutputFilePath ?? "out.mda", "deployment package file");
		var normalizedMdaFileFolder = ObjectUtil.ThrowIfNull(Path.GetDirectoryName(normalizedMdaFile));
		this.fileSystem.AddAllowedPath(normalizedMdaFileFolder);
		allowedLocations.Add(normalizedMdaFileFolder);
		processBuilder.AddPackageSteps(process, project, normalizedMdaFile, options.GenerateFullJavaDebugInfo);
	}

	private static void PopulateProjectOptions(IProject project, IBuildOptions options)
	{
		// Defaults: version 'unversioned', an empty description, and a project name that falls
		// back to the project's own Name.
		project.ModelVersion = options.ModelVersion ?? "unversioned";
		project.ModelDescription = options.ModelDescription ?? "";
		project.SprintrProjectName = options.ProjectName ?? project.Name;
	}

	private ExecutionStatus GenerateSbom(IProject project, IBuildOptions options)
	{
		// Without --output, the SBOM goes to sbom.json inside the project's deployment directory.
		var sbomFilePath = options.OutputFilePath ?? Path.Combine(project.DeploymentDir, "sbom.json");
		Console.WriteLine("Generating software bill of materials to " + sbomFilePath);

		var result = sbomGenerationProvider.GenerateAndExport(project, sbomFilePath);
		// A failed result becomes a BuildException, with the inner exception attached when there
		// is one; BuildRunnerMode catches it and reports ErrorBuildError.
		if (result.Failed)
		{
			LoggerUtil.Error(logger, result.ErrorMessage);
			Console.WriteLine("Software bill of materials could not be generated");
			if (result.Exception != null)
			{
				throw new BuildException(result.ErrorMessage, result.Exception);
			}
			else
			{
				throw new BuildException(result.ErrorMessage);
			}
		}
		Console.WriteLine("Software bill of materials generated successfully");

		// Writing an SBOM never changes the running app, so no restart is reported.
		return ExecutionStatus.FinishedNoRestartRequired;
	}
}
