using System.Windows.Media;

namespace CalriRa.Graphics
{
    public static class ColorList
    {
        /// <summary>
        /// Eight distinct colours that read well on white.
        /// </summary>
        private static readonly Color[] _ver1 =
        {
            Colors.Blue,
            Colors.Red,
            Colors.Green,
            Colors.DarkOrange,
            Colors.Purple,
            Colors.SaddleBrown,
            Colors.DeepPink,
            Colors.Teal
        };

        /// <summary>
        /// Returns count colours, repeating the palette when more than eight are asked for.
        /// </summary>
        public static Color[] GetColorVer1(int count)
        {
            var colors = new Color[count];
            for (var i = 0; i < colors.Length; i++)
            {
                colors[i] = _ver1[i % _ver1.Length];
            }
            return colors;
        }
    }
}
