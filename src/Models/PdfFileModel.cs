using System.ComponentModel;

namespace KneeboardBuilder.Models
{
    /// <summary>
    /// A PDF or HTML file waiting in the convert queue, with the aircraft and group it goes to.
    /// Every change is announced, so the convert command can be re-evaluated.
    /// </summary>
    public class PdfFileModel : INotifyPropertyChanged
    {
        private string _filePath;
        private string _fileName;
        private string _tempPath;
        private string _groupName;
        private string _replaceOption;
        private bool _markDelete;
        private AircraftModel _aircraft;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FilePath
        {
            get => _filePath;
            set
            {
                // Every setter raises PropertyChanged, even when the value is unchanged.
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string TempPath
        {
            get => _tempPath;
            set
            {
                _tempPath = value;
                OnPropertyChanged("TempPath");
            }
        }

        public string GroupName
        {
            get => _groupName;
            set
            {
                _groupName = value;
                OnPropertyChanged("GroupName");
            }
        }

        //null or one of MainViewModel.FileReplaceOptions
        public string ReplaceOption
        {
            get => _replaceOption;
            set
            {
                _replaceOption = value;
                OnPropertyChanged("ReplaceOption");
            }
        }

        public bool MarkDelete
        {
            get => _markDelete;
            set
            {
                _markDelete = value;
                OnPropertyChanged("MarkDelete");
            }
        }

        public AircraftModel Aircraft
        {
            get => _aircraft;
            set
            {
                _aircraft = value;
                OnPropertyChanged("Aircraft");
            }
        }

        /// <summary>
        /// The property names passed here must match the property names exactly, or bindings and
        /// the command's re-evaluation never see the change.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the check and the call cannot leave a
            // null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
