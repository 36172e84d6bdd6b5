/*
 * Declares a tree node that exposes only its parent, allowing upward navigation.
 */
namespace QuabeNix.Foundation.Windows {
    public interface ITreeViewNode {
        ITreeViewNode Parent { get; }
    }
}
