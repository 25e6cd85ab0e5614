// Stand-in for the host's licensable options (Maps.Licensing.Interfaces): the options src asks about.
namespace Maps.Licensing.Interfaces
{
    /// <summary>The licensable options src asks ILicenseService about.</summary>
    public enum LicenseOptionName
    {
        /// <summary>The base licence the Array Tomography plug-in needs to be active.</summary>
        PerseusBase,

        /// <summary>The licence Stitch All needs.</summary>
        MapsPlus
    }
}
