// Stand-in for the host's stitching settings (Maps.Plugins.Interfaces.Services): plain settable values, for the stand-in
// configuration service to hand out as IStitchingSettings.
namespace Maps.Plugins.Interfaces.Services
{
    public class StitchingSettings : IStitchingSettings
    {
        public bool CropStitchedImage { get; set; }

        public bool BlendStitchedTiles { get; set; } = true;

        public bool NormalizeBrightess { get; set; }

        public bool UseCalculatedPositions { get; set; } = true;
    }
}
