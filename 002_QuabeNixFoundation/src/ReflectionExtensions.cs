using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace QuabeNix.Foundation
{
    public static class ReflectionExtensions
    {
        /// <summary>Public instance methods of the type, inherited ones included, that carry the attribute.</summary>
        public static IEnumerable<MethodInfo> GetAllMethodsWithAttribute(Type type, Type attributeType)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(item => item.IsDefined(attributeType, true));
        }

        public static bool HasCustomAttribute(this Type type, Type attributeType)
        {
            return type.IsDefined(attributeType, true);
        }

        public static bool HasProperty(this Type type, string name)
        {
            return type.GetProperties().Any(item => item.Name == name);
        }

        /// <summary>True when the change concerns the named property (an empty name means all properties).</summary>
        public static bool HasProperty(this PropertyChangedEventArgs e, string name)
        {
            return e.PropertyName.IsEmpty() || e.PropertyName == name;
        }

        /// <summary>Value of the named public property; null when there is none.</summary>
        public static object GetPropertyValue(this object value, string name)
        {
            var property = value.GetType().GetProperties().FirstOrDefault(item => item.Name == name);
            return property == null ? null : property.GetValue(value, null);
        }

        /// <summary>Invokes the named public static method of the type.</summary>
        public static object InvokeMethod(this Type type, string name, params object[] args)
        {
            return type.InvokeMember(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, args);
        }
    }
}
