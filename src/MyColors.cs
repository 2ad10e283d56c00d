/*
 * Defines two shared RGB colors, a strong blue and a lighter blue.
 */
namespace LANTADEX
{
    public class MyColors
    {

        public static System.Drawing.Color Active = System.Drawing.Color.FromArgb(0x21, 0x96, 0xF3);
        public static System.Drawing.Color Passive = System.Drawing.Color.FromArgb(0x7E, 0xC2, 0xF8);
    }
}
