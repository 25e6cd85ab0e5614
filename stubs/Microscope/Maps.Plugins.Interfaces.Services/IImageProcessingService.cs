// Stand-in for the host's image processing service (Maps.Plugins.Interfaces.Services): finds a pattern image in search
// layers (section finder) and matches two image files (position refinement).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Maps.Common.OpenCV;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IImageProcessingService
    {
        /// <summary>
        /// Finds the pattern image (the plug-in passes a WPF BitmapSource; taken as object so that implementations load
        /// under Mono, which has no PresentationCore) in the search layers, reporting progress (percent, status).
        /// </summary>
        Task<PatternImageFinderResult> MatchAndFindImages(
            PatternImageFinderParameters parameters,
            IList<IVisibleLayer> searchLayers,
            object patternImage,
            Length patternImagePixelSize,
            Action<double, string> progress,
            CancellationToken cancellationToken);

        Task<MatchImageResult> MatchImageAsync(MatchImageParameters parameters);
    }
}
