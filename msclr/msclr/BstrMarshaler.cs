/*
 * Copies a managed string into a newly allocated BSTR, writes its address to the caller's char
 * pointer, and frees the BSTR when disposed or finalized.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {
        internal class BstrMarshaler : context_node_base, IDisposable
        {
            private IntPtr _ip;

            /// <summary>
            /// The pointer written to *_to_object stays valid only until this object is disposed,
            /// because Dispose frees the same allocation.
            /// </summary>
            public unsafe BstrMarshaler(char** _to_object, String from)
            {
                _ip = Marshal.StringToBSTR(from);
                *_to_object = (char*)_ip.ToPointer();
            }

            ~BstrMarshaler()
            {
                Dispose(false);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    if (_ip != IntPtr.Zero)
                        Marshal.FreeBSTR(_ip);
                }
                else
                {
                    if (_ip != IntPtr.Zero)
                        Marshal.FreeBSTR(_ip);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                // Suppressing finalization after the explicit free keeps the finalizer from
                // freeing the BSTR again.
                GC.SuppressFinalize(this);
            }
        }
    }
}
