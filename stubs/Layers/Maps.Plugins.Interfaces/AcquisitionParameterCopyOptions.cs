// Stand-in for the host's acquisition parameter copy options (Maps.Plugins.Interfaces).
namespace Maps.Plugins.Interfaces
{
    public enum AcquisitionParameterCopyOptions
    {
        Default,
    }
}
