// Stand-in for the host's core size type (Rendario.Types): a width and a height as lengths, e.g. an image's pixel
// size.
using System;

namespace Rendario.Types
{
    [Serializable]
    public struct SizeLength
    {
        public SizeLength(Length width, Length height)
        {
            this.Width = width;
            this.Height = height;
        }

        public Length Width { get; }

        public Length Height { get; }

        public override string ToString()
        {
            return $"{this.Width} x {this.Height}";
        }
    }
}
