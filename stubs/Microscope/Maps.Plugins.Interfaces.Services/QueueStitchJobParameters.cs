// Stand-in for the host's stitch job parameters (Maps.Plugins.Interfaces.Services). The plug-in passes them by position;
// the ones it passes as literals (null, true, false) keep neutral names, as nothing tells what they mean.
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Interfaces.Services
{
    public class QueueStitchJobParameters
    {
        public QueueStitchJobParameters(
            ITileLayer tileLayer,
            object option2,
            string outputFileName,
            bool cropStitchedImage,
            bool blendStitchedTiles,
            bool flag6,
            bool flag7,
            bool flag8,
            bool flag9,
            bool flag10,
            bool flag11,
            bool normalizeBrightness,
            object option13,
            object option14,
            bool useCalculatedPositions)
        {
            this.TileLayer = tileLayer;
            this.OutputFileName = outputFileName;
        }

        public ITileLayer TileLayer { get; }

        public string OutputFileName { get; }
    }
}
