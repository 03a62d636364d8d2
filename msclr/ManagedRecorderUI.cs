/*
 * Declares a 56-byte sequential struct for the native recorder UI. Its nested proxy class routes
 * managed resize callbacks to that struct through NativeModule.ResizeEventNative.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 0067

[StructLayout(LayoutKind.Sequential, Size = 56)]
[CLSCompliant(false)]
public struct ManagedRecorderUI
{
    public class delegate_proxy_type
    {

        public unsafe void ResizeEventManagedCallback(System.Drawing.Rectangle area, int monitor)
        {
            ManagedRecorderUI* ptrNative_target = m_p_native_target;
            // After detach clears the target, any further resize callback throws
            // ArgumentNullException instead of calling native code.
            if (null == ptrNative_target)
            {
                throw new System.ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
            }
            NativeModule.ResizeEventNative(ptrNative_target, area, monitor);
        }

        unsafe ManagedRecorderUI* m_p_native_target;

        public unsafe delegate_proxy_type(ManagedRecorderUI* pNativeTarget)
        {
            m_p_native_target = pNativeTarget;
        }

        public unsafe void detach()
        {
            m_p_native_target = null;
        }
    }
};
