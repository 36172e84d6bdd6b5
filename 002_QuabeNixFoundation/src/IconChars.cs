/*
 * Character codes that draw as symbols such as bullets, check boxes and arrows when shown in a
 * Wingdings font.
 */
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    public static class IconChars
    {

        /// <summary>
        /// In any other font these show as plain letters.
        /// </summary>
        public static class WingDings
        {
            public const char Bullet = 'l';
            public const char BoxCheck = 'þ';
            public const char BoxX = 'ý';
            public const char Box = 'o';
            public const char ArrowRight = 'ð';
            public const char ArrowDownRight = 'ø';
        }
        
    }
}
