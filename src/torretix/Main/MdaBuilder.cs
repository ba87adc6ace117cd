/*
 * Runs a command-line build of a Zenranix project file. It sets up the service container and
 * modeler core, prints the chosen options, loads the project, fills in project metadata and then
 * either packages it into an MDA file or runs it, depending on the target. Build drives these
 * steps in a fixed order and announces each one on the console first. PrepareProject hands the
 * project to ModelerCore.Instance before BuildProject assembles and runs the deployment process.
 */
using System;
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Deployment;
using Zenranix.Modeler.Plugins;
using Zenranix.Modeler.Runners;
using Zenranix.Modeler.Utility.DIContainer;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Process = Zenranix.Modeler.Utility.Progress.Process;

namespace Zenranix.TorreTix
{
    class MdaBuilder
    {
        private readonly string mprFilePath;
        private readonly BuildOptions options;

        public MdaBuilder(string mprFilePath, BuildOptions options)
        {
            this.mprFilePath = mprFilePath;
            this.options = options;
        }

        public void Build()
        {
            // The service locator and modeler core are set up before the project file is opened.
            // The core object is not kept here; later code reaches it through
            // ModelerCore.Instance.
            Console.WriteLine("Initializing...");
            var assemblySource = new AssemblySource();
            ServiceLocator.Initialize(
                new ContainerFactory(new AssemblyTypesProvider(assemblySource)).CreateContainer());
            new ModelerCore(assemblySource, null);

            Console.WriteLine("Starting build for Zenranix Project file: " + mprFilePath);
            WriteOptions();

            Console.WriteLine("Reading project file...");
            // UseLooseVersionCheck is true only when --loose-version-check was given.
            IProject project = ProjectLoader.OpenMprFile(mprFilePath, options.UseLooseVersionCheck);

            Console.WriteLine("Preparing project...");
            PrepareProject(project);

            Console.WriteLine("Building project...");
            BuildProject(project);
        }

        private void WriteOptions()
        {
            // An optional setting that was not given becomes a null entry and is dropped below,
            // while the target line is always present. For example, with only --model-version=1.2
            // given, two lines are printed: the target and "Model version: 1.2".
            var descriptions = new[]
                                   {
                                       string.Format(" * Build target: {0}", options.Target),
                                       options.MdaFilePath == null ? null : string.Format(" * Deployment package file: {0}", options.MdaFilePath),
                                       options.ModelVersion == null ? null : string.Format(" * Model version: {0}", options.ModelVersion),
                                       options.ModelDescription == null ? null : string.Format(" * Model description: {0}", options.ModelDescription),
                                       options.ProjectName == null ? null : string.Format(" * Project name: {0}", options.ProjectName),
                                   };
            var usedDescriptions = descriptions.Where(d => d != null).ToArray();
            if (!usedDescriptions.Any())
                return;

            Console.WriteLine("Using the following options:");
            Console.WriteLine(usedDescriptions.NewlineSeparated());
        }

        private void BuildProject(IProject project)
        {
            // One Process collects all the steps, and the builder gets its Java paths from the
            // build options through BuildOptionsJavaLocationProvider.
            var process = new Process("Build", true);
            var processBuilder = new DeploymentProcessBuilder(project, new BuildOptionsJavaLocationProvider(options),
                                                              new StartupInfoProvider());

            // Any target other than Package takes the run branch, so Deploy adds run steps instead
            // of packaging steps.
            if (options.Target == BuildTarget.Package)
            {
                // Without --output the package goes to "out.mda". The path is passed through
                // BuildUtil.NormalizePath together with a label for the file.
                var fileName = BuildUtil.NormalizePath(options.MdaFilePath ?? "out.mda", "deployment package file");

                processBuilder.AddPackageSteps(process, fileName);
            }
            else
            {
                processBuilder.AddRunSteps(process, false);
            }

            // Nothing runs until here; the runner executes the steps added above.
            new ProcessRunner().Run(process);
        }

        private void PrepareProject(IProject project)
        {
            // Missing options fall back to defaults: the version "unversioned", an empty
            // description, and the project's own name as the registered name.
            project.ModelVersion = options.ModelVersion ?? "unversioned";
            project.ModelDescription = options.ModelDescription ?? "";
            project.SprintrProjectName = options.ProjectName ?? project.Name;

            // A new configuration named "Dummy" is made active in place of whatever the project
            // file had selected.
            project.Settings.ConfigurationSettings.ActiveConfiguration = new Zenranix.Modeler.Settings.Configuration(project.Settings.ConfigurationSettings, "Dummy");

            var languageSettings = project.Settings.LanguageSettings;
            // The active language is the one whose code equals the default language code. If none
            // matches, FirstOrDefault yields null.
            languageSettings.ActiveLanguage = languageSettings.Languages.FirstOrDefault(l => l.Code == languageSettings.DefaultLanguageCode);

            ModelerCore.Instance.SetProject(project, false);
        }
    }
}
