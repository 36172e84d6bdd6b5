using System.Collections.Generic;
using System.Xml.Linq;
using QuabeNix.Foundation;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  public abstract class InstallerAction {
    protected InstallerAction(InstallerActionType type) {
      Type = type;
    }

    protected InstallerAction(InstallerAction source) : this(source.Type) {
    }

    public InstallerActionType Type { get; private set; }

    public abstract InstallerAction Copy();

    protected abstract IEnumerable<XElement> GetXml();

    public XElement ToXml() {
      return new XElement("Action", new XElement("Type", Type), GetXml());
    }

    public static InstallerAction Create(XElement actionElement) {
      if (actionElement.GetElementValue("Type").ToEnum(InstallerActionType.Invalid) == InstallerActionType.Command) return new InstallerActionCommand(actionElement);
      return new InstallerActionPackage(actionElement);
    }
  }
}
