using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;
using Microsoft.Win32;
using AppvGenWpf.OptionsExplorer.SubClasses;
using System.Windows.Controls;
using Tordadex.Sft.Debug;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.WpfHelpers;
using Tordadex.Sft.WpfHelpers.Converters;
using Tordadex.Sft.Utils;
using Application = System.Windows.Application;
using System.Windows.Controls.Primitives;
using Cursor = System.Windows.Input.Cursor;
using DragDropEffects = System.Windows.DragDropEffects;
using MessageBox = System.Windows.MessageBox;
using Stream = System.IO.Stream;
using TabControl = System.Windows.Controls.TabControl;
using Thread = System.Threading.Thread;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;
using Tordadex.Sft.OptionsExplorer;
using BusinessLayer.Snapshots;
using BusinessLayer.Common;
using TreeView = System.Windows.Controls.TreeView;

namespace AppvGenWpf
{
    public partial class FormMain : Window
    {
        private delegate void DummyDelegate();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private struct Buffer
        {
            public string buffer;
            public bool find;

            public Buffer(string str, bool flag)
            {
                buffer = str;
                find = flag;
            }
        }

        public class ConnectProperty
        {
            public string Type { get; set; }

            public ConnectProperty(string type)
            {
                Type = type;
            }
        }


        public delegate Tordadex.Sft.Process.SftFileSystemEntity FindNextDeledate(string str, bool inFiles, bool inDirectories, bool matchWhole, bool matchCase);
        public delegate Tordadex.Sft.Process.SftRegisterEntity FindNextRegDeledate(string str, bool inKeys, bool inValues, bool inData, bool matchWhole, bool matchCase);

    }
}
