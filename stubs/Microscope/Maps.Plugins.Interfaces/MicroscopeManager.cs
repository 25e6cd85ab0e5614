// Stand-in for a host microscope manager (Maps.Plugins.Interfaces): a microscope device whose connection, stage position
// (its R is the stage rotation), stage rotation ability and field width are set by whoever drives it (the example host,
// the tests). Setting IsConnected raises IsConnectedChanged.
using System;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public class MicroscopeManager : IMicroscopeManager
    {
        private bool isConnected;

        public MicroscopeManager(Guid pluginGuid)
        {
            this.PluginGuid = pluginGuid;
            this.CurrentStagePosition = new Position(Length.Empty, Length.Empty, Length.Empty, Angle.Empty);
            this.CanRotateStage = true;
            this.Hfw = Length.FromMicrometers(100.0);
        }

        public Guid PluginGuid { get; }

        public event EventHandler IsConnectedChanged;

        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }

            set
            {
                if (this.isConnected != value)
                {
                    this.isConnected = value;
                    this.IsConnectedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public Position CurrentStagePosition { get; set; }

        public bool CanRotateStage { get; set; }

        public Length Hfw { get; set; }
    }
}
