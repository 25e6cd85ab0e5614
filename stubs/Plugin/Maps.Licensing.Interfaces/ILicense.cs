// Stand-in for a licence of the host (Maps.Licensing.Interfaces), as ILicenseService.GetLicense returns it.
namespace Maps.Licensing.Interfaces
{
    /// <summary>One licensed option.</summary>
    public interface ILicense
    {
        /// <summary>Whether the option is licensed and activated.</summary>
        bool IsActivated { get; }
    }
}
