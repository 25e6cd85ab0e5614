// Stand-in for the host's job base class (Maps.Plugins.Data.Job): the state every job keeps; a job names itself.
using System;
using System.Runtime.Serialization;
using Maps.Common.PerseusBase;

namespace Maps.Plugins.Data.Job
{
    [DataContract(IsReference = true)]
    public abstract class JobBase : IJob
    {
        protected JobBase()
        {
            this.Guid = Guid.NewGuid();
        }

        [DataMember]
        public Guid Guid { get; protected set; }

        public abstract string DisplayName { get; }

        [DataMember]
        public Guid PluginGuid { get; set; }

        [DataMember]
        public bool UsesMicroscope { get; set; }

        [DataMember]
        public bool CanBeStarted { get; set; }

        [DataMember]
        public bool IsScheduled { get; set; }

        [DataMember]
        public JobState JobState { get; set; }

        [DataMember]
        public double Progress { get; set; }
    }
}
