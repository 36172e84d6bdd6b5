/*
 * Describes a named installer in a folder with one action, and converts it to and from XML. The
 * XML constructor starts from the defaults and overwrites them from child elements.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuabeNix.Foundation;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  public sealed class Installer {
    public Installer(InstallerAction action = null) {
      Id = Guid.NewGuid();
      Name = "New Installer";
      FolderId = InstallerFolder.RootFolderId;
      Action = action ?? new InstallerActionPackage();
    }

    /// <summary>
    /// The copy keeps the name, the folder and a copy of the action, but gets a new Id from the
    /// default constructor.
    /// </summary>
    public Installer(Installer source) : this((InstallerAction)null) {
      Name = source.Name;
      FolderId = source.FolderId;
      Action = source.Action.Copy();
    }

    public Installer(XContainer element) : this((InstallerAction)null) {
      // A null element leaves the defaults in place: a new Id, the root folder and an empty
      // package action.
      if (element == null) return;
      Name = element.GetElementValue("Name");
      Id = element.GetElementValue("Id").MakeGuid();
      FolderId = element.GetElementValue("FolderId").MakeGuid();
      if (Id == Guid.Empty) Id = Guid.NewGuid();
      // A FileName element marks the package form. Otherwise the first Action element whose Type
      // parses to a valid action type is used, and the default package action stays if none does.
      if (element.GetElementValue("FileName").IsNotEmpty()) {
        Action = new InstallerActionPackage(element);
      } else {
        XElement firstAction = element.Elements("Action").Where(item => {
          return item.GetElementValue("Type").ToEnum(InstallerActionType.Invalid) != InstallerActionType.Invalid;
        }).FirstOrDefault();
        if (firstAction != null) Action = InstallerAction.Create(firstAction);
      }
    }

    public InstallerAction Action { get; private set; }
    public Guid FolderId { get; set; }
    public Guid Id { get; set; }
    public string Name { get; set; }

    public static bool IsZalvotoInstallerFile(string fileName) {
      string extension = Path.GetExtension(fileName).MakeString();
      return extension.Equals(".pdqi", StringComparison.OrdinalIgnoreCase) || extension.Equals(".pdqinstaller", StringComparison.OrdinalIgnoreCase);
    }

    public XElement ToXml() {
      return new XElement("Installer", new XAttribute("Version", AppInfo.Executing.Version), new XAttribute("ProductCode", AppInfo.Executing.ProductCode),
        new XElement("Name", Name), new XElement("Id", Id), new XElement("FolderId", FolderId), Action.ToXml());
    }
  }
}
