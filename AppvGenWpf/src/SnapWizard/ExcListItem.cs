/*
 * Represents one checkable entry built from a file path, with the file's name (without extension)
 * kept alongside it. Each property setter raises a change notification, even when the value is
 * unchanged, so any listener sees every assignment.
 */
using System.ComponentModel;
namespace AppvGenWpf.SnapWizard
{
    public class ExcListItem : INotifyPropertyChanged
    {
        public ExcListItem(string path)
        {
            IsChecked = true;
            Path = path;
            // The name is taken once from the path; for example, "C:\tools\app.exe" gives "app".
            // Setting Path afterwards leaves Name as it was.
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }
        public ExcListItem(string path, bool isChecked)
        {
            IsChecked = isChecked;
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Path"));
            }
        }
        private bool _isChecked;
        private string _name;
        private string _path;
    }
}
