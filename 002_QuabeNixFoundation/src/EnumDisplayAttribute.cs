using System;
using System.Globalization;
using System.Linq;

namespace QuabeNix.Foundation
{
    /// <summary>Display text of an enum value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayAttribute : Attribute
    {
        public EnumDisplayAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>Text of the value's [EnumDisplay]; the value's name when it has none; "" for null.</summary>
        public static string GetText(Enum value)
        {
            return Find<EnumDisplayAttribute>(value, item => item.Text) ?? Types.MakeString(value);
        }

        /// <summary>Text from the attribute of type T on the value's field; null when there is none.</summary>
        internal static string Find<T>(Enum value, Func<T, string> text) where T : Attribute
        {
            var field = value == null ? null : value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
            return attribute == null ? null : text(attribute);
        }
    }

    /// <summary>Long display text of an enum value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayLongAttribute : Attribute
    {
        public EnumDisplayLongAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>Text of the value's [EnumDisplayLong]; else as EnumDisplayAttribute.GetText.</summary>
        public static string GetText(Enum value)
        {
            return EnumDisplayAttribute.Find<EnumDisplayLongAttribute>(value, item => item.Text) ?? EnumDisplayAttribute.GetText(value);
        }
    }

    /// <summary>Short display text of an enum value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayShortAttribute : Attribute
    {
        public EnumDisplayShortAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        /// <summary>Text of the value's [EnumDisplayShort]; else as EnumDisplayAttribute.GetText.</summary>
        public static string GetText(Enum value)
        {
            return EnumDisplayAttribute.Find<EnumDisplayShortAttribute>(value, item => item.Text) ?? EnumDisplayAttribute.GetText(value);
        }
    }

    /// <summary>The culture's full name of a day of the week.</summary>
    public class EnumDisplayLongDayOfWeekAttribute : EnumDisplayLongAttribute
    {
        public EnumDisplayLongDayOfWeekAttribute(DayOfWeek day)
            : base(CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day))
        {
        }
    }

    /// <summary>The culture's abbreviated name of a day of the week.</summary>
    public class EnumDisplayShortDayOfWeekAttribute : EnumDisplayShortAttribute
    {
        public EnumDisplayShortDayOfWeekAttribute(DayOfWeek day)
            : base(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day))
        {
        }
    }
}
