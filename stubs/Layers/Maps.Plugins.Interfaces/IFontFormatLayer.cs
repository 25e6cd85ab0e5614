// Stand-in for the host's layer with a text label (Maps.Plugins.Interfaces): annotation layers implement it.
namespace Maps.Plugins.Interfaces
{
    public interface IFontFormatLayer
    {
        FontFormat FontFormat { get; }
    }
}
