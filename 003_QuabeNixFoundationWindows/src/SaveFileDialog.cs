namespace QuabeNix.Foundation.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using WinForms = System.Windows.Forms;


    /// <summary>
    /// Asks for a file to save to, offering the given file types; the folder and type last used are kept in the settings
    /// (the counterpart of <see cref="OpenFileDialog" />).
    /// </summary>
    public class SaveFileDialog
    {
        private readonly List<DialogFileType> _fileTypes = new List<DialogFileType>();

        private readonly UISettings _settings;

        private readonly string _title;

        public SaveFileDialog(UISettings settings, string title)
        {
            _settings = settings;
            _title = title;
        }

        public DialogFileType SelectedFileType { get; private set; }

        public List<DialogFileType> FileTypes
        {
            get { return _fileTypes; }
        }


        /// <summary>
        /// Returns the chosen file name, or null when the user cancels.
        /// </summary>
        public string SelectFile(string defaultName)
        {
            SelectedFileType = null;

            var dialog = new WinForms.SaveFileDialog
            {
                Filter = FileTypes.Select(item => item.ToString()).JoinWith("|"),
                AddExtension = true,
                OverwritePrompt = true,
                RestoreDirectory = true,
                Title = _title,
                ValidateNames = true,
                FileName = defaultName
            };

            _settings.ReadFileDialog(dialog, _title);
            if (dialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                SelectedFileType = FileTypes[dialog.FilterIndex - 1];
                return dialog.FileName;
            }

            return null;
        }
    }
}
