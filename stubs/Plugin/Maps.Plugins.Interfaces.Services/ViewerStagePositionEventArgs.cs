// Stand-in for the host's event data of a stage point picked in the viewer (Maps.Plugins.Interfaces.Services).
using System;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>A stage point the user picked in the viewer (or the cancellation of the request).</summary>
    public class ViewerStagePositionEventArgs : EventArgs
    {
        public ViewerStagePositionEventArgs(Position stagePosition, Angle viewerRotation)
        {
            StagePositon = stagePosition;
            ViewerRotation = viewerRotation;
        }

        private ViewerStagePositionEventArgs()
        {
            Canceled = true;
        }

        /// <summary>The answer when the user cancelled the request.</summary>
        public static ViewerStagePositionEventArgs CanceledSelection
        {
            get { return new ViewerStagePositionEventArgs(); }
        }

        public bool Canceled { get; }

        /// <summary>The picked stage position (src's spelling).</summary>
        public Position StagePositon { get; }

        /// <summary>The viewer's rotation when the point was picked.</summary>
        public Angle ViewerRotation { get; }
    }
}
