using System.ComponentModel;

namespace CaptureInterop.AudioDevices
{
    public partial class DeviceVolumeListener
    {
        private const uint WAIT_OBJECT_0 = 0;
        private const uint WHDR_DONE = 0x00000001;
        private const int WaveInHelperSize = 152;

        /// <summary>
        /// Records from the device until it is canceled, reporting each filled buffer's peak as a
        /// percentage and handing the buffer back to the device; then stops the device and frees
        /// everything it took.
        /// </summary>
        unsafe private void RunVolumeListener(object sender, DoWorkEventArgs e)
        {
            tWAVEFORMATEX* format = GetWaveFormat();
            void* waveInEvent = NativeModule.CreateEventW(null, 0, 0, null);
            WaveInHelper* waveInHelper = (WaveInHelper*)NativeModule.AllocateMemory(WaveInHelperSize);
            HWAVEIN__* waveInHandle = null;
            try
            {
                for (int offset = 0; offset < WaveInHelperSize; offset += 4)
                {
                    *(int*)((byte*)waveInHelper + offset) = 0;
                }
                if (waveInEvent == null || !InitializeWaveResources(&waveInHandle, waveInEvent, waveInHelper, format)
                    || !SystemCallSucceeded(NativeModule.waveInStart(waveInHandle)))
                {
                    return;
                }
                wavehdr_tag** headers = (wavehdr_tag**)((byte*)waveInHelper + 88);
                // The buffers were queued from header 1 on, and the device fills them in that order.
                uint next = 1;
                while (!_device.Canceled)
                {
                    if (NativeModule.WaitForSingleObject(waveInEvent, 100) != WAIT_OBJECT_0)
                    {
                        continue;
                    }
                    while (!_device.Canceled && (headers[next]->dwFlags & WHDR_DONE) != 0)
                    {
                        _device.UpdateVolume(GetMaxVolumeAsPercentageFromRawData(headers[next]->dwBytesRecorded, (byte*)headers[next]->lpData));
                        NativeModule.AddBuffer(waveInHelper);
                        next = (next + 1) % 16;
                    }
                }
            }
            finally
            {
                if (waveInHandle != null)
                {
                    NativeModule.waveInReset(waveInHandle);
                    wavehdr_tag** headers = (wavehdr_tag**)((byte*)waveInHelper + 88);
                    for (int index = 0; index < 16; index++)
                    {
                        if (headers[index] != null)
                        {
                            NativeModule.waveInUnprepareHeader(waveInHandle, headers[index], 32);
                        }
                    }
                    NativeModule.waveInClose(waveInHandle);
                }
                NativeModule.FreeWaveBuffers(waveInHelper);
                NativeModule.ClearWaveHeaders(waveInHelper);
                NativeModule.delete(waveInHelper);
                if (waveInEvent != null)
                {
                    NativeModule.CloseHandle(waveInEvent);
                }
                NativeModule.delete(format);
            }
        }
    }
}
