// Stand-in for the host's layer permissions (Maps.Plugins.DataTypes): what the user may do with a layer.
using System;

namespace Maps.Plugins.DataTypes
{
    [Flags]
    public enum LayerPermission
    {
        None = 0,

        Rename = 1,

        Delete = 2,

        /// <summary>Move the layer to another group of the layer tree.</summary>
        MoveTo = 4,

        /// <summary>Copy the layer to another group of the layer tree.</summary>
        CopyTo = 8,

        Copy = 16,

        /// <summary>Move, rotate or resize the layer in the viewer.</summary>
        TransformLayer = 32,

        /// <summary>Drag the layer in the viewer: a transformation of the layer.</summary>
        Move = 64 | TransformLayer,

        Align = 128,

        Export = 256,

        Modify = 512,

        PropertyEdit = 1024,

        /// <summary>Everything but moving the layer, in the viewer or in the tree.</summary>
        NoMovement = Rename | Delete | CopyTo | Copy | Align | Export | Modify | PropertyEdit,
    }
}
