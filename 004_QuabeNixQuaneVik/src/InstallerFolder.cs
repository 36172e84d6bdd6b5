/*
 * Models a named folder of installers identified by a GUID, with an optional parent GUID, and
 * converts it to and from XML. A static root folder with a fixed GUID is created once, when the
 * type is first used. Both the parameterless constructor and the XML constructor leave Id
 * non-empty. ToXml writes the Name, Id and ParentId elements that the XML constructor reads back,
 * and adds version and product attributes that the constructor ignores.
 */
namespace QuabeNix.QuaneVik
{
    using System;
    using System.Xml.Linq;
    using QuabeNix.Foundation;

    public class InstallerFolder
    {
        static InstallerFolder()
        {
            // The initializer runs after the parameterless constructor, so the random Id set there
            // is replaced with RootFolderId.
            RootFolder = new InstallerFolder
            {
                Name = "Installers",
                Id = RootFolderId,
            };
        }

        public InstallerFolder()
        {
            this.Id = Guid.NewGuid();
        }

        public InstallerFolder(XContainer element)
        {
            this.Name = element.GetElementValue("Name");
            this.Id = element.GetElementValue("Id").MakeGuid();
            this.ParentId = element.GetElementValue("ParentId").MakeGuid0();

            // When the parsed Id is Guid.Empty, a fresh GUID replaces it; ParentId is kept exactly
            // as parsed, including null.
            if (this.Id == Guid.Empty)
            {
                this.Id = Guid.NewGuid();
            }
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public static InstallerFolder RootFolder { get; private set; }

        /// <summary>
        /// Builds a new Guid on each call, but always from the same text, so every call returns an
        /// equal value.
        /// </summary>
        public static Guid RootFolderId => new Guid("A915EE54-6403-40F0-9082-85E36CA517EC");

        public XElement ToXml()
        {
            return new XElement(
                "InstallerFolder",
                new XAttribute("Version", AppInfo.Executing.Version),
                new XAttribute("ProductCode", AppInfo.Executing.ProductCode),
                new XElement("Name", this.Name),
                new XElement("Id", this.Id),
                new XElement("ParentId", this.ParentId));
        }
    }
}
