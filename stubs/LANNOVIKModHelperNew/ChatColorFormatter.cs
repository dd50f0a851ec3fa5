// Replacement for LANNOVIKModHelperNew's ChatColorFormatter, which NuGet doesn't serve: colour
// tags for the text of a notice.
using GTA.Math;

namespace LANNOVIKModHelperNew
{
    public static class ChatColorFormatter
    {
        /// <summary>A colour given as red, green and blue from 0 to 255, as "#RRGGBB".</summary>
        public static string ConvertRGBColortoHex(Vector3 color)
        {
            return "#" + ((int)color.X).ToString("X2") + ((int)color.Y).ToString("X2") + ((int)color.Z).ToString("X2");
        }

        public static string StartCustomColor(string hex) => "<font color='" + hex + "'>";

        public static string EndCustomColor() => "</font>";
    }
}
