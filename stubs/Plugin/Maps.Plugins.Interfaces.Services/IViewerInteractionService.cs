// Stand-in for the host's viewer interaction service (Maps.Plugins.Interfaces.Services): asks the user to pick points, lines and areas in the viewer.
using System;
using System.Threading.Tasks;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Puts the viewer in a mode where the user picks something, and answers with what was picked.</summary>
    public interface IViewerInteractionService
    {
        /// <summary>Raised when the user has picked the stage point asked for by RequestStagePoint.</summary>
        event EventHandler<ViewerStagePositionEventArgs> StagePointSelectionComplete;

        /// <summary>Lets the user pick a stage point, showing the graphic at the cursor.</summary>
        Task<ViewerStagePositionEventArgs> RequestStagePoint(StagePointGraphic graphic);

        /// <summary>Lets the user drag an area and answers with it and its image (at most maxImageSize pixels wide/high).</summary>
        Task<AreaSelectionDetails> RequestImageFromAreaSelection(int maxImageSize);

        /// <summary>Lets the user drag an area and answers with it (no image).</summary>
        Task<AreaSelectionDetails> RequestRegionFromViewer();

        /// <summary>Lets the user draw a straight line.</summary>
        Task<LineSelectionDetails> RequestLineSelect();

        /// <summary>Lets the user draw a free-hand line.</summary>
        Task<FreeHandLineDetails> RequestFreeHandCoordinateLine();

        /// <summary>Ends any pick mode: the viewer's default control again.</summary>
        void RequestResetToDefaultControl();
    }
}
