/*
 * Serializable record linking a layer GUID to its parent layer's GUID; both are set only by the
 * constructor or, on load, by the serializer writing the fields.
 */
using System;
using System.Runtime.Serialization;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    [Serializable]
    [DataContract(IsReference = true, Namespace = "http://schemas.datacontract.org/2004/07/Rendario.Applications.Perseus.Plugin.ArrayTomo.Manager")]
    public class LayerData 
    {
        [DataMember]
        private Guid layerGuid;

        [DataMember]
        private Guid parentLayerGuid;

        public Guid LayerGuid
        {
            get
            {
                return this.layerGuid;
            }

            // Private setters keep the pair unchanged after construction for outside callers.
            private set
            {
                this.layerGuid = value;
            }
        }

        public Guid ParentLayerGuid
        {
            get
            {
                return this.parentLayerGuid;
            }

            private set
            {
                this.parentLayerGuid = value;
            }
        }

        public LayerData(Guid layerGuid, Guid parentLayerGuid)
        {
            this.LayerGuid = layerGuid;
            this.ParentLayerGuid = parentLayerGuid;
        }
    }
}
