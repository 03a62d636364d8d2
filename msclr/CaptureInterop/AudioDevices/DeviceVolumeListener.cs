/*
 * Opens one wave-input device as 16-bit mono PCM at 44.1 kHz and turns captured samples into 0-100
 * peak percentages for the MasterAudioDevice it serves. The two-argument constructor attaches
 * RunVolumeListener to a BackgroundWorker, and RunListener starts that worker so capture runs off
 * the caller's thread. Setup runs GetWaveFormat, then InitializeWaveResources. That method opens
 * the device with retries, hands the handle and a buffer size to the native WaveInHelper, prepares
 * headers and queues the buffers, stopping at the first failed step.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CaptureInterop.AudioDevices
{
    public partial class DeviceVolumeListener : IDisposable
    {
        private const uint MMSYSERR_NOERROR = 0;
        private const uint WAVERR_SYNC = 35;
        private const uint CALLBACK_EVENT = 0x00050000;
        private const ushort WAVE_FORMAT_PCM = 1;
        private const uint c_buffersNum = 15;

        private int _deviceIndex;
        private MasterAudioDevice _device;
        private BackgroundWorker _volumeWorker;

        public DeviceVolumeListener(int deviceIndex, MasterAudioDevice device)
        {
            _deviceIndex = deviceIndex;
            _device = device;
            _volumeWorker = new BackgroundWorker();
            _volumeWorker.DoWork += RunVolumeListener;
        }

        public DeviceVolumeListener()
        {
        }

        public void RunListener()
        {
            _volumeWorker.RunWorkerAsync();
        }

        public static int GetMaxVolumeAsPercentage(uint volumeLevel)
        {
            // Scales a magnitude to percent of full scale: 16384 gives 50, 32767 gives 100, and
            // larger inputs go above 100.
            return (int)(((float)volumeLevel / Int16.MaxValue) * 100.0);
        }

        unsafe private static int GetMaxVolumeAsPercentageFromRawData(uint audioDataLength, byte* audioData)
        {
            int maxAmplitude = 0;
            uint count = audioDataLength / 2; // 16-bit audio so really count is half of audioDataLength
            for (uint audioByte = 0; audioByte < count; audioByte += 1)
            {
                // Reads the bytes as signed 16-bit samples and ignores an odd trailing byte;
                // Math.Abs in int turns -32768 into 32768 without overflow.
                int tmpValue = System.Math.Abs((int)((Int16*)audioData)[audioByte]);
                maxAmplitude = (maxAmplitude < tmpValue) ? tmpValue : maxAmplitude;
            }
            // Integer math truncates: a peak of 16384 gives 1638400 / 32767 = 50, and an empty
            // buffer gives 0.
            return maxAmplitude * 100 / Int16.MaxValue;
        }

        unsafe private tWAVEFORMATEX* GetWaveFormat()
        {
            // 18 bytes is the size of WAVEFORMATEX with no extra data, matching cbSize = 0; the
            // block is not freed here.
            tWAVEFORMATEX* pWaveFormat = (tWAVEFORMATEX*)NativeModule.AllocateMemory(18);
            pWaveFormat->wFormatTag = WAVE_FORMAT_PCM;
            pWaveFormat->nChannels = 1;
            pWaveFormat->nSamplesPerSec = 44100;
            pWaveFormat->wBitsPerSample = 16;
            // For these settings: 44100 * 1 * 16 / 8 = 88200 bytes per second, and a block of 2
            // bytes per frame.
            pWaveFormat->nAvgBytesPerSec = pWaveFormat->nSamplesPerSec * pWaveFormat->nChannels * pWaveFormat->wBitsPerSample / 8;
            pWaveFormat->nBlockAlign = (ushort)(pWaveFormat->nChannels * pWaveFormat->wBitsPerSample / 8);
            pWaveFormat->cbSize = 0;
            return pWaveFormat;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private bool TryOpenWaveDevice(HWAVEIN__** waveInHandle, tWAVEFORMATEX* format, void* waveInEvent)
        {
            uint result = MMSYSERR_NOERROR;

            bool waveOpenSucceeded = true;
            // Up to 10 attempts with a 200 ms pause after each failure, about 2 seconds at worst;
            // WAVERR_SYNC also ends the loop, but the method still returns false.
            for (int i = 0; i < 10; i++)
            {
                result = NativeModule.waveInOpen(waveInHandle, (uint)_deviceIndex, format, waveInEvent, 0, CALLBACK_EVENT);
                if (result == MMSYSERR_NOERROR || result == WAVERR_SYNC)
                {
                    break;
                }
                else
                {
                    NativeModule.Sleep(200);
                }
            }

            if (result != MMSYSERR_NOERROR)
            {
                waveOpenSucceeded = false;
            }

            return waveOpenSucceeded;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool SystemCallSucceeded(uint result)
        {
            return (result == MMSYSERR_NOERROR);
        }

        private ushort ToBytes(ushort bits)
        {
            return (ushort)(bits >> 3);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private bool InitializeBuffersForRecording(WaveInHelper* waveInHelper)
        {
            bool result = true;
            for (uint i = 0; i < c_buffersNum; i++)
            {
                if (0 == NativeModule.AddBuffer(waveInHelper))
                {
                    result = false;
                    break;
                }
            }
            return (result);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private bool InitializeWaveResources(HWAVEIN__** waveInHandle, void* waveInEvent, WaveInHelper* waveInHelper, tWAVEFORMATEX* format)
        {
            // About a tenth of a second, rounded down to whole blocks: 2 * 1 * 44100 / 10 = 8820,
            // then / 2 * 2 stays 8820, which is under the 64000 cap.
            uint size = (uint)(ToBytes(format->wBitsPerSample) * format->nChannels) * format->nSamplesPerSec / 10 / format->nBlockAlign * format->nBlockAlign;

            const uint MAX_BUFFER_SIZE = 64000;

            if (size > MAX_BUFFER_SIZE)
            {
                size = MAX_BUFFER_SIZE;
            }

            // The && chain fixes the order: OpenWaveIn reads the handle that waveInOpen wrote, and
            // buffers are queued only after the headers are prepared.
            if (TryOpenWaveDevice(waveInHandle, format, waveInEvent) && NativeModule.OpenWaveIn(waveInHelper, *waveInHandle, size) != 0 && NativeModule.PrepareWaveHeaders(waveInHelper) != 0)
            {

                return InitializeBuffersForRecording(waveInHelper);
            }
            return false;
        }

        #region IDisposable Members

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool IsDisposing)
        {
        }

        // Dispose()
        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                // Take this object off the finalization queue
                System.GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
