/*
 * Settings for a UI element type live under the entry assembly's registry path, then UISettings,
 * then the type name; each child appends its name to the parent's path.
 */
using System;
using System.IO;

namespace QuabeNix.Foundation.Windows
{
public class UISettings : UIRegistrySettings
{
    /// <summary>
    /// Static, so this base path is computed once per process and shared by all instances.
    /// </summary>
    private static readonly string _registryKey = System.IO.Path.Combine(AppInfo.Entry.AssemblyRegistryPath, "UISettings");

    public UISettings(Type elementType)
        : base(System.IO.Path.Combine(_registryKey, elementType.Name.MakeString()))
    {
    }

    public UISettings(RegistrySettings parent, string name)
        : base(System.IO.Path.Combine(parent.Path, name))
    {
    }

    public UISettings OpenChild(string name)
    {
        return new UISettings(this, name);
    }
}
}
