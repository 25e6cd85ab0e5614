/*
 * Extends BaseLayerParameters with persisted settings for a layer group: an overview pattern
 * image, the stitch-during-acquisition choice and results directory, a section order flag, a
 * section preview lookup table and preview group GUIDs, and the section detection mode. Properties
 * read and write the backing fields and raise PropertyChanged, except SectionPreviewLUT. On load,
 * InternalOnDeserialized first runs the base migration, then moves values saved under the older
 * frame-named fields into their section-named counterparts.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;

    [Serializable]
    [DataContract(IsReference = true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager")]
    public class LayerGroupParameters : BaseLayerParameters
    {
        #region Serialized Data Members

        /// <summary>
        /// OptionalField lets binary-formatted data that lacks these fields still load; the
        /// frame-named fields are read only by the migration in InternalOnDeserialized.
        /// </summary>
        [DataMember]
        [OptionalField]
        private Dictionary<Guid, Guid> framePreviewLUT;

        [DataMember]
        [OptionalField]
        private Guid? framePreviewGroupGuid;

        [DataMember]
        [OptionalField]
        private Guid? frameRefinementPreviewGroupGuid;

        [DataMember]
        private ATPatternImage overviewPatternImage;

        /// <summary>
        /// The data-contract member name is taken from this field name, so renaming the field
        /// breaks loading of saved data.
        /// </summary>
        [DataMember]
        private bool stitchDuringAquisition;

        [DataMember]
        private string stitchedResultsDirectory;

        [DataMember]
        private bool sectionOrderSet;

        /// <summary>
        /// Maps one GUID to another; stays null when nothing was saved or migrated.
        /// </summary>
        [DataMember]
        private Dictionary<Guid, Guid> sectionPreviewLUT;

        [DataMember]
        private Guid? sectionPreviewGroupGuid;

        [DataMember]
        private Guid? sectionRefinementPreviewGroupGuid;

        [DataMember]
        [OptionalField]
        private SectionDetectionMode detectionMode;

        #endregion

        #region Public properties

        public ATPatternImage OverviewPatternImage
        {
            get
            {
                return this.overviewPatternImage;
            }

            set
            {
                this.overviewPatternImage = value;
                this.OnPropertyChanged("OverviewPatternImage");
            }
        }

        public bool StitchDuringAcquisition
        {
            get
            {
                return this.stitchDuringAquisition;
            }

            set
            {
                this.stitchDuringAquisition = value;
                this.OnPropertyChanged("StitchDuringAcquisition");
            }
        }

        public string StitchedResultsDirectory
        {
            get
            {
                return this.stitchedResultsDirectory;
            }

            set
            {
                this.stitchedResultsDirectory = value;
                this.OnPropertyChanged("StitchedResultsDirectory");
            }
        }

        public bool SectionOrderSet
        {
            get
            {
                return this.sectionOrderSet;
            }

            set
            {
                this.sectionOrderSet = value;
                this.OnPropertyChanged("SectionOrderSet");
            }
        }

        public Dictionary<Guid, Guid> SectionPreviewLUT
        {
            get
            {
                return this.sectionPreviewLUT;
            }

            // Raises no PropertyChanged, and changes made inside the dictionary raise none either.
            set
            {
                this.sectionPreviewLUT = value;
            }
        }

        public Guid? SectionPreviewGroupGuid
        {
            get
            {
                return this.sectionPreviewGroupGuid;
            }

            set
            {
                this.sectionPreviewGroupGuid = value;
                this.OnPropertyChanged("SectionPreviewGroupGuid");
            }
        }

        public Guid? SectionRefinementPreviewGroupGuid
        {
            get
            {
                return this.sectionRefinementPreviewGroupGuid;
            }

            set
            {
                this.sectionRefinementPreviewGroupGuid = value;
                this.OnPropertyChanged("SectionRefinementPreviewGroupGuid");
            }
        }

        public SectionDetectionMode DetectionMode
        {
            get
            {
                return this.detectionMode;
            }

            set
            {
                this.detectionMode = value;
                this.OnPropertyChanged("DetectionMode");
            }
        }

        #endregion

        #region Serialization

        protected override void InternalOnDeserialized(StreamingContext context)
        {
            // Base migration runs first so the layer type is corrected before the group-specific
            // fields are moved.
            base.InternalOnDeserialized(context);

            // Example: data saved with only framePreviewLUT loads with that dictionary in
            // sectionPreviewLUT and framePreviewLUT null; when both exist the frame one is left as
            // it is.
            if (this.sectionPreviewLUT == null && this.framePreviewLUT != null)
            {
                this.sectionPreviewLUT = this.framePreviewLUT;
                this.framePreviewLUT = null;
            }

            // Same move for the preview group GUID, done only when the section value is null so a
            // saved section value is never overwritten.
            if (this.framePreviewGroupGuid.HasValue && this.sectionPreviewGroupGuid == null)
            {
                this.sectionPreviewGroupGuid = this.framePreviewGroupGuid;
                this.framePreviewGroupGuid = null;
            }

            // And the same for the refinement preview group GUID.
            if (this.frameRefinementPreviewGroupGuid.HasValue && this.sectionRefinementPreviewGroupGuid == null)
            {
                this.sectionRefinementPreviewGroupGuid = this.frameRefinementPreviewGroupGuid;
                this.frameRefinementPreviewGroupGuid = null;
            }
        }

        #endregion
    }
}
