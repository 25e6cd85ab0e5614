namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager
{
    /// <summary>
    /// Enum that will be used to identify what custom layer is selected out of the array tomo group
    /// </summary>
    public enum ArrayTomoLayerType
    {
        /// <summary>
        /// None is zero, so it is the default when nothing is identified.
        /// </summary>
        None,
        SampleArrayGroup,
        TilesetArrayGroup,
        FrameGroup,
        Frame,
        Tileset,
        Section,
        SectionGroup
    }
}
