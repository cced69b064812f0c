/*
 * Tags special marker colours: ColorCode packs seven channel tests into one byte, and GetTag maps
 * that byte to a ColorTags value whose numbers are the same codes.
 */
using System.Collections;
using System.Drawing;
using System.Linq;

namespace LegoPod.Attributes
{
    public static class SColors
    {
        private const int Parent_Code = 102;
        private const int Layer_Code = 105;
        private const int Material_Code = 90;

        private static byte ColorCode(Color c)
        {
            // Bit 0 is the first test, so ByLayer (A=1, R=1, G=0, B=0) sets bits 0, 3, 5 and 6,
            // giving 1+8+32+64 = 105, the Layer_Code.
            BitArray b = new BitArray(new[] {c.R == 1, c.R == 0, c.G == 1, c.G == 0, c.B == 1, c.B == 0, c.A == 1});
            byte[] sss = new byte[1];
            b.CopyTo(sss, 0);
            return sss.Single();
        }

        public static Color ByLayer = Color.FromArgb(1, 1, 0, 0);

        public static Color ByParent = Color.FromArgb(1, 0, 1, 0);

        public static Color ByMat = Color.FromArgb(1, 0, 0, 1);


        public static ColorTags GetTag(Color c)
        {
            byte code = ColorCode(c);

            switch (code)
            {
                case Parent_Code:
                    return ColorTags.Parent;

                case Material_Code:
                    return ColorTags.Material;

                case Layer_Code:
                    return ColorTags.Layer;

                // Any colour whose code matches none of the three, including every colour with
                // alpha other than 1, is Normal.
                default:
                    return ColorTags.Normal;
            }
        }

        public enum ColorTags
        {
            Normal=0,
            Layer=Layer_Code,
            Parent= Parent_Code,
            Material =Material_Code
        }
    }
}
