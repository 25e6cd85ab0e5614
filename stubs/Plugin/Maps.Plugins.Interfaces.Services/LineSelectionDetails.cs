// Stand-in for the host's answer to a line-selection request in the viewer (Maps.Plugins.Interfaces.Services).
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>What IViewerInteractionService.RequestLineSelect answers: the line's stage points.</summary>
    public class LineSelectionDetails
    {
        public LineSelectionDetails(List<Position> points)
        {
            Points = points;
        }

        private LineSelectionDetails()
        {
            Canceled = true;
        }

        /// <summary>The answer when the user cancelled the request.</summary>
        public static LineSelectionDetails CanceledSelection
        {
            get { return new LineSelectionDetails(); }
        }

        public bool Canceled { get; }

        public List<Position> Points { get; }
    }
}
