// Stand-in for the host's answer to a free-hand line request in the viewer (Maps.Plugins.Interfaces.Services).
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>What IViewerInteractionService.RequestFreeHandCoordinateLine answers: the drawn line's stage points.</summary>
    public class FreeHandLineDetails
    {
        public FreeHandLineDetails(List<Position> stagePoints)
        {
            StagePoints = stagePoints;
        }

        private FreeHandLineDetails()
        {
            Canceled = true;
        }

        /// <summary>The answer when the user cancelled the request.</summary>
        public static FreeHandLineDetails CanceledSelection
        {
            get { return new FreeHandLineDetails(); }
        }

        public bool Canceled { get; }

        public List<Position> StagePoints { get; }
    }
}
