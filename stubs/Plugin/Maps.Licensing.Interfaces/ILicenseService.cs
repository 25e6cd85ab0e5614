// Stand-in for the host's licence service (Maps.Licensing.Interfaces): looks up the licence of an option.
namespace Maps.Licensing.Interfaces
{
    /// <summary>The host's licences.</summary>
    public interface ILicenseService
    {
        /// <summary>The licence of the given option (never null).</summary>
        ILicense GetLicense(LicenseOptionName option);

        /// <summary>Whether this is an internal (maker's) installation.</summary>
        bool IsInternal { get; }
    }
}
