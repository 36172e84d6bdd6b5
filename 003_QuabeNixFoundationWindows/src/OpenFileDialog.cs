/*
 * Wraps the WinForms open-file dialog. The filter is built from FileTypes, plus an all-files entry
 * when IncludeAllFiles is set. Stored settings are applied through UISettings.ReadFileDialog,
 * keyed by the title. After OK, the chosen filter is recorded in SelectedFileType.
 */
namespace QuabeNix.Foundation.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using WinForms = System.Windows.Forms;


    public class OpenFileDialog
    {
        private readonly List<DialogFileType> _fileTypes = new List<DialogFileType>();

        private readonly UISettings _settings;

        private readonly string _title;

        public OpenFileDialog(UISettings settings, string title)
        {
            _settings = settings;
            _title = title;
            IncludeAllFiles = true;
        }

        public bool IncludeAllFiles { get; set; }

        public DialogFileType SelectedFileType { get; private set; }

        public List<DialogFileType> FileTypes
        {
            get { return _fileTypes; }
        }


        public string SelectFile()
        {
            // Returns the first chosen name, or null when the dialog is cancelled, because the
            // result is then empty.
            return Select(true).FirstOrDefault();
        }


        public IEnumerable<string> SelectFiles()
        {
            return Select(true);
        }


        private IEnumerable<string> Select(bool multiselect)
        {
            // Reset before showing, so a cancelled call leaves SelectedFileType null instead of
            // keeping the previous choice.
            SelectedFileType = null;

            // Copies the list so the all-files entry is not added to the public FileTypes on every
            // call.
            var fileTypes = FileTypes.ToList();
            if (IncludeAllFiles)
            {
                fileTypes.Add(DialogFileType.AllFiles);
            }

            var dialog = new WinForms.OpenFileDialog
            {
                Filter = fileTypes.Select(item => item.ToString()).JoinWith("|"),
                AddExtension = true,
                CheckFileExists = true,
                RestoreDirectory = true,
                Title = _title,
                ValidateNames = true,
                Multiselect = multiselect
            };

            _settings.ReadFileDialog(dialog, _title);
            if (dialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                // FilterIndex is 1-based. With two file types plus all files, choosing the third
                // filter gives index 3, which maps to fileTypes[2], the all-files entry.
                SelectedFileType = fileTypes[dialog.FilterIndex - 1];
                return dialog.FileNames;
            }

            return new string[0];
        }
    }
}
