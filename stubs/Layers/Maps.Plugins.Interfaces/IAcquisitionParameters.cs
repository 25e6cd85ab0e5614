// Stand-in for the host's acquisition parameters (Maps.Plugins.Interfaces): data a plug-in keeps with a layer.
namespace Maps.Plugins.Interfaces
{
    public interface IAcquisitionParameters
    {
        void CopyFrom(IAcquisitionParameters parameters);

        void CopyFrom(IAcquisitionParameters parameters, AcquisitionParameterCopyOptions options);

        void Clear();

        void ResetAcquisition();
    }
}
