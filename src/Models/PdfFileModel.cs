using System.ComponentModel;
using System.Runtime.CompilerServices;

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

        public string FilePath { get { return _filePath; } set { _filePath = value; OnPropertyChanged(); } }
        public string FileName { get { return _fileName; } set { _fileName = value; OnPropertyChanged(); } }
        public string TempPath { get { return _tempPath; } set { _tempPath = value; OnPropertyChanged(); } }
        public string GroupName { get { return _groupName; } set { _groupName = value; OnPropertyChanged(); } }
        //null or one of MainViewModel.FileReplaceOptions
        public string ReplaceOption { get { return _replaceOption; } set { _replaceOption = value; OnPropertyChanged(); } }
        public bool MarkDelete { get { return _markDelete; } set { _markDelete = value; OnPropertyChanged(); } }
        public AircraftModel Aircraft { get { return _aircraft; } set { _aircraft = value; OnPropertyChanged(); } }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
