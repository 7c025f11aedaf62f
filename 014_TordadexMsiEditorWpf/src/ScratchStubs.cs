using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class MsiViewModel : ViewModelBase
    {
        public event TransformChangedEventHandler TransformChanged;
        public event TitleChangedDelegate TitleChanged;
        public static void RefreshMsi(Msi msi) { }
        public void SaveMsi(string destinationFilePath = null) { }
        internal bool SaveTransform(string fileName) { return true; }
        public bool IsChanged { get; private set; }
        public bool IsReadOnly { get { return false; } }
        public string FileName { get; set; }
        public string FilePath { get { return null; } }
        public Msi Msi { get { return null; } }
        public List<Window> DependentWindows { get; set; }
        public string FirstAppliedTransfrom { get; set; }
        public string PathToSaveTransform { get; set; }
        public bool IsTransformApplied { get; set; }
        public string StatusInfo { get; private set; }
        public delegate void TransformChangedEventHandler();
        public delegate void TitleChangedDelegate();
    }
}
namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public static class Helper
    {
        public static void AsyncActionWithProgress(string message, Action action, Action<Task> onFinishedAction = null, bool withCancel = false) { }
        public static void ShowWindowInformation(string title, string buttonName, string message, int width, int heigth, List<string> errList = null, bool isShowLogPath = false) { }
    }
}
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class MsiTextBox : System.Windows.Controls.TextBox { }
}
