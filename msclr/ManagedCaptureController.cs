/*
 * Managed ICaptureController wrapper that only stores the native capture-controller pointer passed
 * to its constructor.
 */
using System.Windows;
using CaptureDotNet.AudioDevices;

using CaptureDotNet;
using Microsoft.Win32;

public class ManagedCaptureController : CaptureDotNet.ICaptureController
{
    unsafe CaptureInterop.ICaptureController* m_pCaptureController = null;

    public unsafe ManagedCaptureController(CaptureInterop.ICaptureController* pCaptureController)
    {
        m_pCaptureController = pCaptureController;
    }
}
