// Stand-in for the host's font format of a layer's label (Maps.Plugins.Interfaces).
namespace Maps.Plugins.Interfaces
{
    public class FontFormat
    {
        public double FontSize { get; set; } = 12;

        public bool BoldText { get; set; }
    }
}
