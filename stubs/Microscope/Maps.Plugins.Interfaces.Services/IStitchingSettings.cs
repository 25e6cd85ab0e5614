// Stand-in for the host's stitching settings (Maps.Plugins.Interfaces.Services), read through
// IConfigurationService.GetSettings<IStitchingSettings>(). NormalizeBrightess is spelled as the plug-in spells it.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IStitchingSettings
    {
        bool CropStitchedImage { get; }

        bool BlendStitchedTiles { get; }

        bool NormalizeBrightess { get; }

        bool UseCalculatedPositions { get; }
    }
}
