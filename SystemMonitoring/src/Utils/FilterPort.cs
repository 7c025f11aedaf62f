/*
 * Wraps a Windows filter manager communication port. The constructor connects by name and
 * allocates a four-byte unmanaged buffer. The integer SendMessage overload writes its code into
 * that shared buffer and forwards it to the raw-buffer overload, which calls FilterSendMessage.
 * Dispose or the finalizer closes the handle and frees the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SystemMonitoring.Utils.Native;

namespace SystemMonitoring.Utils
{
    class FilterPort : IDisposable
    {
        public FilterPort( string portName )
        {
            var hr = NativeMethods.FilterConnectCommunicationPort(
                portName,
                0,
                IntPtr.Zero,
                0,
                IntPtr.Zero,
                ref _handle );

            // A nonzero status aborts construction, so the message buffer is never allocated.
            if ( hr != 0 )
            {
                throw new Win32Exception( ( int ) hr );
            }

            _message = Marshal.AllocHGlobal( sizeof( int ) );
        }

        ~FilterPort()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Zeroing each field after release makes repeated Dispose calls, including the
            // finalizer's, do nothing.
            if ( _handle != IntPtr.Zero )
            {
                NativeMethods.CloseHandle( _handle );

                _handle = IntPtr.Zero;
            }

            if ( _message != IntPtr.Zero )
            {
                Marshal.FreeHGlobal( _message );

                _message = IntPtr.Zero;
            }
        }

        public HRESULT SendMessage( int Message, IntPtr OutBuffer, uint OutBufferSize, ref uint BytesReturned )
        {
            HRESULT hr;

            // The lock keeps concurrent callers from overwriting the shared buffer before their
            // code has been sent.
            lock ( _locker )
            {
                Marshal.WriteInt32( _message, Message );

                hr = SendMessage( _message, sizeof( uint ), OutBuffer, OutBufferSize, ref BytesReturned );
            }

            return hr;
        }

        public HRESULT SendMessage( IntPtr InBuffer, uint InBufferSize, IntPtr OutBuffer, uint OutBufferSize, ref uint BytesReturned )
        {
            var hr = NativeMethods.FilterSendMessage(
                _handle,
                InBuffer,
                InBufferSize,
                OutBuffer,
                OutBufferSize,
                ref BytesReturned );

            // These three statuses are returned for the caller to inspect, and any other status
            // becomes an exception.
            if ( hr == 0 || hr == HRESULT.MORE_DATA || hr == HRESULT.NO_MORE_ITEMS )
            {
                return hr;
            }

            throw Marshal.GetExceptionForHR( ( int ) hr );
        }

        private IntPtr _handle  = IntPtr.Zero;
        private IntPtr _message = IntPtr.Zero;

        private object _locker = new object();
    }
}
