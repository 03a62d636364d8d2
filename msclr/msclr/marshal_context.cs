/*
 * Collects objects in a list and, on Dispose, disposes every entry that implements IDisposable in
 * list order, skipping the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {

        internal class marshal_context : IDisposable
        {
            /// <summary>
            /// Entries are not removed after disposal and the class has no finalizer, so without an
            /// explicit Dispose call nothing here releases the listed objects.
            /// </summary>
            internal readonly LinkedList<Object> _clean_up_list = new LinkedList<Object>();

            public marshal_context()
            {
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    foreach (Object item in this._clean_up_list)
                    {
                        IDisposable d = item as IDisposable;
                        if (d != null)
                        {
                            d.Dispose();
                        }
                    }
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
