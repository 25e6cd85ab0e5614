// Stand-in for the host's settings service (Rendario.Applications.Perseus.Interfaces): hands out the settings object of a given type.
namespace Rendario.Applications.Perseus.Interfaces
{
    /// <summary>The host's settings, one object per settings type.</summary>
    public interface IConfigurationService
    {
        /// <summary>The current settings of type T (e.g. IStitchingSettings).</summary>
        T GetSettings<T>() where T : class;
    }
}
