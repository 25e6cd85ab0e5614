namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Enum value that determines what options are availible when a change is made
    /// </summary>
    public enum ApplyChangesOption
    {
        /// <summary>
        /// Single is the first member, so it is the default value.
        /// </summary>
        Single,
        All,
        Following,
        Previous
    }
}
