/*
 * Splits a flags enum value into the declared members whose bits it contains, and fetches display
 * text for any enum value through the matching display attribute classes.
 */
namespace QuabeNix.Foundation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    public static class EnumExtensions
    {
        [ UsedImplicitly ]
        public static IEnumerable<System.Enum> Explode(this System.Enum value)
        {
            // Only enum types marked with FlagsAttribute are accepted, since bit testing means
            // nothing for a plain enumeration.
            if (!value.GetType().HasCustomAttribute(typeof(FlagsAttribute)))
                throw new ArgumentException("Value type is not a Flag");

            long longValue = Types.MakeLong(value);

            // A member is kept when its bits are a subset of the value, so composite members count
            // too. For example, value 5 with members A=1, B=4 and AB=5 yields all three. Zero
            // members are skipped because every value contains them.
            return System.Enum.GetValues(value.GetType())
                .Cast<System.Enum>()
                .ToDictionary(item => Types.MakeLong(item))
                .Where(item => (item.Key != 0) && ((item.Key & longValue) == item.Key))
                .Select(item => item.Value)
                .ToArray();
        }

        [ NotNull ]
        public static string GetDisplay([ CanBeNull ] this System.Enum value)
        {
            return EnumDisplayAttribute.GetText(value);
        }

        [ NotNull ]
        public static string GetDisplayLong([ CanBeNull ] this System.Enum value)
        {
            return EnumDisplayLongAttribute.GetText(value);
        }

        [ NotNull ]
        public static string GetDisplayShort([ CanBeNull ] this System.Enum value)
        {
            return EnumDisplayShortAttribute.GetText(value);
        }
    }
}
