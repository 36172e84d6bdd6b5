/*
 * Pairs a file-type label with an extension and formats it as a file dialog filter entry.
 */
namespace QuabeNix.Foundation.Windows
{
    public class DialogFileType
    {
        public DialogFileType(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        private static readonly DialogFileType _allFiles = new DialogFileType("All Files", "*");

        public string Name { get; private set; }

        public string Extension { get; private set; }

        public override string ToString()
        {
            // For example, "Text" and "txt" give "Text (*.txt)|*.txt", and AllFiles gives "All
            // Files (*.*)|*.*".
            return "{0} (*.{1})|*.{1}".FormatWith(Name, Extension);
        }

        public static DialogFileType AllFiles { get { return _allFiles; } }
    }
}
