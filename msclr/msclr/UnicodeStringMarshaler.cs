/*
 * Copies a managed string into unmanaged memory as null-terminated UTF-16 and writes that address
 * to the caller's char pointer. The memory is released with FreeHGlobal on Dispose or
 * finalization.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {

        internal class UnicodeStringMarshaler : context_node_base, IDisposable
        {
            private IntPtr _ip;

            public unsafe UnicodeStringMarshaler(char** _to_object, String _from_object)
            {
                // StringToHGlobalUni returns IntPtr.Zero for a null string, which is why Dispose
                // checks for zero before freeing; the caller's pointer is then null too.
                _ip = Marshal.StringToHGlobalUni(_from_object);
                *_to_object = (char*)_ip.ToPointer();
            }

            ~UnicodeStringMarshaler()
            {
                Dispose(false);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    if (_ip != IntPtr.Zero)
                        Marshal.FreeHGlobal(_ip);
                }
                else
                {
                    if (_ip != IntPtr.Zero)
                        Marshal.FreeHGlobal(_ip);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
