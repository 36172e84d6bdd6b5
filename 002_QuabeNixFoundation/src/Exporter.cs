/*
 * Wraps XML elements in a root named "QuabeNix.Export" that is stamped with the product code, name
 * and version from an AppInfo. It also recognizes such roots, optionally for one product code, and
 * reads back their version.
 */
namespace QuabeNix.Foundation
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using JetBrains.Annotations;

    public static class Exporter
    {
        public const string ExportDataElementName = "QuabeNix.Export";
        
        [ NotNull ]
        public static XElement Export(
            [ NotNull ] AppInfo appInfo,
            [ NotNull ] IEnumerable< XElement > elements)
        {
            if (appInfo == null)
                throw new System.ArgumentNullException("appInfo");
            if (elements == null)
                throw new System.ArgumentNullException("elements");

            // The Version attribute written here is what GetVersion later reads; the given
            // elements become the root's children.
            return new XElement(ExportDataElementName,
                new XAttribute("Code", appInfo.ProductCode),
                new XAttribute("Name", appInfo.ProductName),
				new XAttribute("Version", appInfo.Version),
				elements);
        }

        [ NotNull ]
        public static XElement Export(
            [ NotNull ] AppInfo appInfo,
            [ NotNull ] params XElement[] elements)
        {
            if (appInfo == null)
                throw new System.ArgumentNullException("appInfo");

            // The cast makes overload resolution pick the IEnumerable overload. Without it, the
            // array would bind to this params overload again and recurse. A null array reaches
            // that overload and throws there.
            return Export(appInfo, (IEnumerable< XElement >)elements);
        }

		[ NotNull ]
		public static System.Version GetVersion([ NotNull ] XElement element)
		{
            if (element == null)
                throw new System.ArgumentNullException("element");

			return element.GetAttribute("Version").MakeVersion();
		}

        public static bool IsExport(
            [ NotNull ] XElement element,
            [ NotNull ] string productCode)
        {
            if (element == null)
                throw new System.ArgumentNullException("element");
            if (productCode == null)
                throw new System.ArgumentNullException("productCode");

            // Both the root name and the Code attribute must match; string equality here is
            // ordinal and case-sensitive.
            return IsExport(element) && (element.GetAttribute("Code") == productCode);
        }
        
        public static bool IsExport([ NotNull ] XElement element)
        {
            if (element == null)
                throw new System.ArgumentNullException("element");

            // The string converts to a name without a namespace, so a root in any XML namespace is
            // not recognized.
            return element.Name == ExportDataElementName;
        }
    }
}
