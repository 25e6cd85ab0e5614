// Stand-in for the host's microscope manager (Maps.Plugins.Interfaces): a microscope device, its connection and its stage.
using System;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public interface IMicroscopeManager
    {
        /// <summary>The guid of the plug-in that drives this microscope.</summary>
        Guid PluginGuid { get; }

        bool IsConnected { get; }

        event EventHandler IsConnectedChanged;

        /// <summary>Where the stage is; its R is the stage rotation.</summary>
        Position CurrentStagePosition { get; }

        bool CanRotateStage { get; }

        /// <summary>The horizontal field width the microscope images with.</summary>
        Length Hfw { get; }
    }
}
