using System.Windows.Media;
using QuabeNix.Foundation.ActiveDirectory;

namespace QuabeNix.Foundation.Windows.ActiveDirectory
{
    /// <summary>
    /// A container of a domain (organizational unit, container, group) that holds computers.
    /// </summary>
    public class ContainerViewModel
    {
        private static readonly ImageSource FolderIcon = NewFolderIcon();

        public ContainerViewModel(DomainViewModel domain, ADObject adObject, bool hasChildren)
        {
            Domain = domain;
            ADObject = adObject;
            HasChildren = hasChildren;
        }

        public ADObject ADObject { get; private set; }

        public DomainViewModel Domain { get; private set; }

        /// <summary>
        /// Whether the container can hold other containers (a group cannot).
        /// </summary>
        public bool HasChildren { get; private set; }

        public virtual ImageSource Icon { get { return FolderIcon; } }

        public string Name { get { return ADObject.Name; } }

        /// <summary>
        /// Whether the computers of the sub-containers can be included.
        /// </summary>
        public virtual bool SupportSubtree { get { return true; } }

        private static ImageSource NewFolderIcon()
        {
            var icon = new DrawingImage(new GeometryDrawing(Brushes.Khaki, new Pen(Brushes.DarkGoldenrod, 1), Geometry.Parse("M1,3 L6,3 8,5 15,5 15,14 1,14 Z")));
            icon.Freeze();
            return icon;
        }
    }
}
