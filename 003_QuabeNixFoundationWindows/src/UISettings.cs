using System;
using System.IO;

namespace QuabeNix.Foundation.Windows
{
public class UISettings : UIRegistrySettings
{
    private static readonly string _registryKey = Path.Combine(AppInfo.Entry.AssemblyRegistryPath, "UISettings");

    public UISettings(Type elementType)
        : base(Path.Combine(_registryKey, elementType.Name.MakeString()))
    {
    }

    public UISettings(RegistrySettings parent, string name)
        : base(Path.Combine(parent.Path, name))
    {
    }

    public UISettings OpenChild(string name)
    {
        return new UISettings(this, name);
    }
}
}
