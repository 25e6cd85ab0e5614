// Stand-in for the host's outline shown at the cursor while the user picks a stage point (Maps.Plugins.Interfaces.Services).
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>The outline (offsets from the cursor) the viewer shows while the user picks a stage point.</summary>
    public class StagePointGraphic
    {
        /// <param name="points">The outline's corners, relative to the cursor (src repeats the first corner at the end).</param>
        /// <param name="closePath">Whether the viewer closes the outline itself (src passes false).</param>
        public StagePointGraphic(List<Position> points, bool closePath)
        {
            Points = points;
        }

        public List<Position> Points { get; }
    }
}
