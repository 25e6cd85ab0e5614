/*
 * Describes a job that finalizes the stitched results for one tileset array group without the
 * microscope. It carries the results root directory and the group, and the engine joins them to
 * find the folder to process. A new job starts idle, startable and scheduled.
 */
using System;
using System.Runtime.Serialization;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Maps.Common.PerseusBase;
using Maps.Plugins.Data.Job;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Jobs
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(JobBase))]
    public class StitchAllAdjustmentJob:JobBase
    {
        /// <summary>
        /// This getter reads the group's display name, so the job needs a non-null group to be
        /// described.
        /// </summary>
        public override string DisplayName { get { return "Finalize stitched results for Tileset Array: " + this.TileSetArrayGroup.DisplayName; } }
        
        public string StitchAllResultsDirectory { get; }
        public ILayerGroup TileSetArrayGroup { get; }
        public StitchAllAdjustmentJob(string stitchAllDirectory, ILayerGroup tileSetArrayGroup)
        {
            this.PluginGuid = PluginGuidHolder.Guid;
            this.StitchAllResultsDirectory= stitchAllDirectory;
            this.UsesMicroscope = false;
            CanBeStarted = true;
            IsScheduled = true;
            this.TileSetArrayGroup = tileSetArrayGroup;
            JobState = JobState.Idle;
        }
        
    }
}
