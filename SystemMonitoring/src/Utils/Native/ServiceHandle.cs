using System;

namespace SystemMonitoring.Utils.Native
{
    /// <summary>
    /// Owns a Service Control Manager handle and closes it once, on Dispose or by the finalizer.
    /// </summary>
    class ServiceHandle : IDisposable
    {
        public ServiceHandle( IntPtr handle )
        {
            _handle = handle;
        }

        ~ServiceHandle()
        {
            Dispose();
        }

        public void Dispose()
        {
            if ( _handle != IntPtr.Zero )
            {
                NativeMethods.CloseServiceHandle( _handle );

                _handle = IntPtr.Zero;
            }

            GC.SuppressFinalize( this );
        }

        protected IntPtr _handle;
    }
}
