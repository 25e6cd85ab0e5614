// Stand-in for the host's static access to its services (Maps.Common.Services): the stand-in host sets no locator, so GetService<T> returns null.
namespace Maps.Common.Services
{
    /// <summary>Static access to the host's services, used by the plug-in's older classes: none on the stand-in host.</summary>
    public static class MapsServices
    {
        public static T GetService<T>() where T : class
        {
            return null;
        }
    }
}
