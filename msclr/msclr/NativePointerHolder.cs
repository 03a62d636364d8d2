/*
 * Owns a native buffer pointer and releases it through NativeModule.FreeBuffer. The release
 * happens on an explicit Dispose or, if that never happens, from the finalizer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {
        internal class NativePointerHolder : context_node_base, IDisposable
        {
            private unsafe sbyte* _ptr;

            ~NativePointerHolder()
            {
                Dispose(false);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    NativeModule.FreeBuffer((void*)_ptr);
                }
                else
                {
                    NativeModule.FreeBuffer((void*)_ptr);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                // Suppressing finalization after the explicit release keeps FreeBuffer from being
                // called a second time on the same pointer.
                GC.SuppressFinalize(this);
            }
        }
    }
}
