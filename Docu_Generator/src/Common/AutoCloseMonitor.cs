using System;
using System.IO;
using System.Threading;
using System.Windows;
using Docu_Generator.Common.Configuration;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Ends a recording started by another program: when the file named by
    /// SessionConfiguration.AutoCloseFilePath appears, Close is raised on the window thread.
    /// </summary>
    public class AutoCloseMonitor
    {
        private static readonly AutoCloseMonitor instance = new AutoCloseMonitor();

        public static AutoCloseMonitor Instance
        {
            get { return instance; }
        }

        public event Action Close;

        /// <summary>
        /// Waits until the file exists, then raises Close; blocks the calling thread until then.
        /// </summary>
        public void Start()
        {
            while (!File.Exists(SessionConfiguration.Instance.AutoCloseFilePath))
            {
                Thread.Sleep(500);
            }

            var handler = this.Close;
            if (handler != null)
            {
                Application.Current.Dispatcher.Invoke(handler);
            }
        }
    }
}
