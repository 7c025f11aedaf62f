/*
 * Opens the Service Control Manager and keeps its handle in the inherited field.
 */
using System;
using System.ComponentModel;

using SystemMonitoring.Utils.Native;

namespace SystemMonitoring.Utils
{
    class ServiceManager : ServiceHandle
    {
        public ServiceManager( string MachineName = null, string DatabaseName = null, SC_MANAGER_ACCESS DesiredAccess = SC_MANAGER_ACCESS.SC_MANAGER_ALL_ACCESS ) : base( IntPtr.Zero )
        {
            _handle = NativeMethods.OpenSCManager( MachineName, DatabaseName, DesiredAccess );

            // A zero handle means the open failed, and the parameterless Win32Exception reports
            // the last Win32 error.
            if ( _handle == IntPtr.Zero )
            {
                throw new Win32Exception();
            }
        }
    }
}
