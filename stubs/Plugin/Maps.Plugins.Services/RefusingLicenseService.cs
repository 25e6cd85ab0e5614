// Stand-in for the host's licence service (Maps.Plugins.Services): refuses every licence, and nothing can change that.
using System.Collections.Generic;
using Maps.Licensing.Interfaces;

namespace Maps.Plugins.Services
{
    /// <summary>
    ///     The stand-in licence service: GetLicense(any option).IsActivated is false and IsInternal is false.
    ///     Nothing can set them: the plug-in's licensed parts stay inactive on the stand-in host.
    /// </summary>
    public sealed class RefusingLicenseService : ILicenseService
    {
        private readonly List<LicenseOptionName> requestedOptions = new List<LicenseOptionName>();

        /// <summary>The options asked about, in order.</summary>
        public IReadOnlyList<LicenseOptionName> RequestedOptions
        {
            get { return requestedOptions.AsReadOnly(); }
        }

        public bool IsInternal
        {
            get { return false; }
        }

        public ILicense GetLicense(LicenseOptionName option)
        {
            requestedOptions.Add(option);
            return new RefusedLicense();
        }
    }
}
