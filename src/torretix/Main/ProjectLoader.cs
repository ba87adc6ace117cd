/*
 * Loads a project from an .mpr file after checking that the file exists and its version is
 * acceptable, and remembers the result between calls. A repeated load of the same file, at the
 * same product version and without a forced full deployment, hands units with unchanged contents
 * hashes back to the loader. Otherwise the previous project is closed and a fresh one is loaded,
 * registered and announced to listeners and plugins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Plugins;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Projects.Conversions;
using Zenranix.Modeler.Projects.Postprocessing;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Projects.Filtering;
using Zenranix.Modeler.Storage.Metamodel.Versioning;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Logging;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.TorreTix
{
    [Service]
    internal class ProjectLoader : IProjectLoader
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly IModelerVersionProvider modelerVersionProvider;
        private readonly IProjectManager projectManager;
        private readonly IPluginManager pluginManager;
        private readonly IMetadataRetriever metadataRetriever;
        private readonly IMprRepository mprRepository;
        private readonly IDatabaseManager databaseManager;
        private IProject previousProject;
        private MprInfo previousMprInfo;

        public ProjectLoader(IModelerVersionProvider modelerVersionProvider, IProjectManager projectManager, IPluginManager pluginManager, IMetadataRetriever metadataRetriever, IMprRepository mprRepository, IDatabaseManager databaseManager)
        {
            this.modelerVersionProvider = modelerVersionProvider;
            this.projectManager = projectManager;
            this.pluginManager = pluginManager;
            this.metadataRetriever = metadataRetriever;
            this.mprRepository = mprRepository;
            this.databaseManager = databaseManager;
        }

        /// <summary>
        /// Returns the loaded project; throws BuildException for a missing file, a rejected
        /// version, a storage read error or a failed conversion.
        /// </summary>
        public IProject Load(string mprFilePath, bool useLooseVersionCheck, bool forceFullDeployment)
        {
            if (!File.Exists(mprFilePath))
            {
                throw new BuildException($"Project file '{mprFilePath}' does not exist.");
            }
            
            // Runs before LoadMpr, so a version mismatch is reported as a BuildException before
            // the file's units are read.
            CheckVersion(mprFilePath, useLooseVersionCheck);
            
            IProject project;
            
            var mprInfo = mprRepository.LoadMpr(mprFilePath, null, false);
            // Exact string comparison including the build number; any difference forces a full
            // reload, even when the loose version check let the file through.
            var isSameZenranixVersion =  mprInfo.Metadata.ProductVersion == modelerVersionProvider.GetVersionWithBuildNumber();
            // FilePath uses plain string equality, so the same file reached through a differently
            // written path counts as a new project; the previous project's ID must also still be a
            // unit in the new file.
            var isSameProjectAsPrevious = previousProject != null && previousProject.FilePath == mprFilePath && mprInfo.Units.ContainsKey(previousProject.ID);

            logger.Debug("Deciding to either refresh or completely reload the project");
            logger.Debug("Zenranix Studio Pro version: " + modelerVersionProvider.GetVersionWithBuildNumber());
            logger.Debug("Project version: " + mprInfo.Metadata.ProductVersion);
            logger.Debug($"isSameProjectAsPrevious: {isSameProjectAsPrevious}");
            
            // We can update the project if:
            // - forceFullDeployment is false
            // - the current Modeler version is used for the project
            // - we are refreshing the exact same project as previous time
            if (!forceFullDeployment && isSameZenranixVersion && isSameProjectAsPrevious)
            {
                logger.Debug("Updating running project is possible, refreshing project in memory.");
                
                // Non-null here because previousMprInfo is always assigned together with
                // previousProject, which this branch requires to be set.
                var unchangedUnitIds = GetUnchangedUnitIds(previousMprInfo!, mprInfo);
                var unitsDict = ProjectUtil.BuildUnitDictionary(previousProject);

                var storageUnits = unchangedUnitIds
                    .ToDictionary(id => id, id => unitsDict[id]);
                // Pass the old project so it can be re-used. The first argument is for the project unit ID.
                storageUnits[previousProject.ID] = (IStorageUnit)previousProject;

                project = LoadProject(mprFilePath, storageUnits);

                // Notify everyone things have changed
                project.RaiseStructureChanged(null);
            }
            else
            {
                // Close the current project if we have one
                if (previousProject != null)
                {
                    // Close events are raised before the new load, and previousProject is cleared
                    // so it is not reused if the load below throws.
                    projectManager.RaiseProjectClosed(previousProject, false);
                    pluginManager.HandleProjectClosed(previousProject);
                    previousProject = null;
                }

                logger.Debug("Updating running project NOT possible.");
                project = LoadProject(mprFilePath, null);
                // Registering and postprocessing before the opened events means listeners and
                // plugins find the project already set up.
                projectManager.Project = project;
                Postprocessor.PostprocessProjectStatic(project);

                // Notify everyone a project is now available.
                projectManager.RaiseBeforeProjectOpened();
                projectManager.RaiseProjectOpened(false);
                pluginManager.HandleProjectOpened(project);
            }

            // Reached only on success; these two values feed the reuse test on the next call.
            previousProject = project;
            previousMprInfo = mprInfo;
            
            return project;
        }

        /// <summary>
        /// A unit counts as unchanged only when it exists in both files with an equal ContentsHash.
        /// Example: old {A:h1, B:h2}, new {A:h1, B:h3, C:h4} gives {A}; changed, added and removed
        /// units are all left out.
        /// </summary>
        private static IEnumerable<Guid> GetUnchangedUnitIds(MprInfo oldMprInfo, MprInfo newMprInfo)
        {
            var unitIds = new HashSet<Guid>();
            
            foreach (var (unitId, oldUnit) in oldMprInfo.Units)
            {
                if (newMprInfo.Units.TryGetValue(unitId, out var newUnit) && oldUnit.ContentsHash == newUnit.ContentsHash)
                {
                    unitIds.Add(unitId);
                }
            }

            return unitIds;
        }

        /// <summary>
        /// A null unchangedUnits becomes an empty dictionary, so nothing is reused and every unit
        /// is read from the file.
        /// </summary>
        private IProject LoadProject(string mprFilePath, Dictionary<Guid, IStorageUnit>? unchangedUnits)
        {
            try
            {
                var project = databaseManager.Do(mprFilePath, db =>
                {
                    var newProject = db.Load<Project>(null, unchangedUnits ?? new Dictionary<Guid, IStorageUnit>(), true);

                    // Load warnings are printed to the console but do not stop the build.
                    if (!db.Log.IsEmpty)
                    {
                        Console.WriteLine("Loading the project resulted in some warnings:");
                        Console.WriteLine(db.Log.ToString());
                    }

                    return newProject;
                });

                // Conversion runs in NonInteractive mode after the database callback returns; a
                // false result becomes a BuildException.
                if (!project.ConvertProject(mprFilePath, ConversionMode.NonInteractive))
                {
                    throw new BuildException("Could not convert the project.");
                }

                return project;
            }
            catch (StorageException ex)
            {
                // Only the StorageException's message is kept; the original exception is not
                // attached as an inner exception.
                throw new BuildException("Error while reading project file: " + ex.Message);
            }
        }

        private void CheckVersion(string mprFilePath, bool useLooseVersionCheck)
        {
            var metadata = RetrieveMetadata(mprFilePath);
            var result = CheckProjectVersion(metadata, useLooseVersionCheck);

            if (result.Failed)
            {
                throw new BuildException($"The MPR file located at {mprFilePath} could not be opened: {result.ErrorMessage}");
            }
        }
        
        /// <summary>
        /// Loose mode defers entirely to the version provider's own check; strict mode requires the
        /// project version to equal the current version with build number, character for character.
        /// </summary>
        private Result CheckProjectVersion(Metadata metadata, bool useLooseVersionCheck)
        {
            var productVersion = metadata.ProductVersion;

            if (useLooseVersionCheck)
            {
                return modelerVersionProvider.CheckProjectVersion(productVersion);
            }

            var version = modelerVersionProvider.GetVersionWithBuildNumber();
            return Result.Conditional(productVersion == version,
                $"Project version '{productVersion}' does not exactly match TorreTix version '{version}'. Use loose version check option for less strict version checking.");
        }

        private Metadata RetrieveMetadata(string mprFilePath)
        {
            var result = metadataRetriever.RetrieveMetadata(mprFilePath);

            if (result.Failed)
            {
                // The original exception is kept as the inner exception, unlike storage errors in
                // LoadProject.
                throw new BuildException(result.ErrorMessage, result.Exception);
            }

            return result.Value;
        }
    }
}
