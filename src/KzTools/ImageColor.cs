/*
 * Holds a named color set: a screen color, a print color and a default print color.
 */
using System.Drawing;

namespace ZalriTra.KzdLib.KzTools
{
    public class ImageColor
    {
        public string Name { get; set; }
        public Color ScreenColor { get; set; }
        public Color PrintColor { get; set; }
        public Color PrintDefaultColor { get; set; }
    }
}
