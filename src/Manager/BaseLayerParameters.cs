/*
 * Base set of persisted acquisition parameters for a layer, carrying its ArrayTomoLayerType and
 * raising PropertyChanged when it changes. After deserialization the private OnDeserialized hook
 * calls the virtual InternalOnDeserialized, where older type values are mapped to current ones and
 * subclasses add their own migration. CopyFrom, Clear and ResetAcquisition are virtual so
 * subclasses can extend them.
 */
namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using Maps.Plugins.Interfaces;

    [Serializable]
    [DataContract(IsReference=true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager")]
    public class BaseLayerParameters : IAcquisitionParameters, INotifyPropertyChanged
    {
        #region Serialized Data Members

        /// <summary>
        /// The field name is the data-contract member name, so renaming it changes the stored
        /// format.
        /// </summary>
        [DataMember]
        private ArrayTomoLayerType arrayTomoLayerType;

        #endregion

        #region Public Properties

        public ArrayTomoLayerType ArrayTomoLayerType
        {
            get
            {
                return this.arrayTomoLayerType;
            }

            set
            {
                this.arrayTomoLayerType = value;
                this.OnPropertyChanged("ArrayTomoLayerType");
            }
        }

        #endregion

        #region Copy Constructors

        public void CopyFrom(IAcquisitionParameters iAcquisitionParameters)
        {
            this.CopyFrom(iAcquisitionParameters, AcquisitionParameterCopyOptions.Default);
        }

        public virtual void CopyFrom(IAcquisitionParameters iAcquisitionParameters, AcquisitionParameterCopyOptions options)
        {
            // Sources of any other IAcquisitionParameters type are ignored, and the base class
            // does not use options.
            var parameters = iAcquisitionParameters as BaseLayerParameters;
            if (parameters != null)
            {
                this.ArrayTomoLayerType = parameters.ArrayTomoLayerType;
            }
        }

        #endregion

        #region Serialization Methods

        [OnDeserialized]
        private void OnDeserializedPrivate(StreamingContext context)
        {
            this.InternalOnDeserialized(context);
        }

        protected virtual void InternalOnDeserialized(StreamingContext context)
        {
            // Writes the field directly, so no PropertyChanged fires during deserialization; for
            // example a stored Frame loads as Section and a stored FrameGroup as SectionGroup.
            if (this.arrayTomoLayerType == ArrayTomoLayerType.Frame)
            {
                this.arrayTomoLayerType = ArrayTomoLayerType.Section;
            }

            if (this.arrayTomoLayerType == ArrayTomoLayerType.FrameGroup)
            {
                this.arrayTomoLayerType = ArrayTomoLayerType.SectionGroup;
            }
        }

        #endregion

        #region Working Methods

        /// <summary>
        /// Kept out of binary serialization so subscribers are not written along with the
        /// parameters.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clear and ResetAcquisition do nothing here; subclasses override them.
        /// </summary>
        public virtual void Clear()
        {
        }

        public virtual void ResetAcquisition()
        {

        }

        #endregion
    }
}
