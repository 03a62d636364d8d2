/*
 * Enumerates the wave-input devices reported by the waveIn API and turns each into a
 * MasterAudioDevice. It also supplies small guards and flag tests for the native multimedia and
 * mixer calls used while building them. The Check helpers turn a non-zero MMRESULT or HRESULT, or
 * a null allocation, into a plain Exception carrying the given message. GetAudioDevices catches
 * that exception per device, so one failing device is dropped instead of the whole list. The
 * mixer-control tests read bit fields of a tagMIXERCONTROLW without changing it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CaptureInterop.AudioDevices
{
    public partial class AudioSystemHelper
    {
        private const uint MMSYSERR_NOERROR = 0;
        private const int S_OK = 0;
        /// <summary>
        /// The top four bits of dwControlType hold the control class, so a list-class type such as
        /// 0x70010000 masks to 0x70000000.
        /// </summary>
        private const uint MIXERCONTROL_CT_CLASS_MASK = 0xF0000000;
        private const uint MIXERCONTROL_CT_CLASS_LIST = 0x70000000;
        private const uint MIXERCONTROL_CONTROLF_UNIFORM = 0x00000001;
        private const uint MIXERCONTROL_CONTROLF_MULTIPLE = 0x00000002;

        public AudioSystemHelper()
        {
        }

        public static List<MasterAudioDevice> GetAudioDevices()
        {
            List<MasterAudioDevice> audioDevicesList = new List<MasterAudioDevice>();
            uint deviceCount = NativeModule.waveInGetNumDevs();
            // Indices run from 0 to count minus one, and a count of zero returns an empty list.
            // Because failed devices are skipped, a device's position in the list need not equal
            // its waveIn index.
            for (int deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++)
            {
                try
                {
                    audioDevicesList.Add(BuildNewAudioDevice(deviceIndex));
                }
                catch (Exception)
                {
                }
            }
            return audioDevicesList;
        }

        private static void CheckMMResult(uint result, string failedMessage)
        {
            if (result != MMSYSERR_NOERROR)
            {
                throw new Exception(failedMessage);
            }
        }

        unsafe private static void DecrementLengthToRemoveNullTerminator(int* length)
        {
            *length -= 1; // Do not report a value larger than the string
        }

        private static void CheckHResult(int hr, string failedMessage)
        {
            if (hr != S_OK)
            {
                throw new Exception(failedMessage);
            }
        }

        unsafe private static void CheckForAllocationFailure(void* allocatedPointer, string failedMessage)
        {
            if (allocatedPointer == null)
            {
                throw new Exception(failedMessage);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private static bool IsControlAList(tagMIXERCONTROLW* control)
        {
            return ((control->dwControlType & MIXERCONTROL_CT_CLASS_MASK) == MIXERCONTROL_CT_CLASS_LIST);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private static bool IsControlUniform(tagMIXERCONTROLW* control)
        {
            return ((control->fdwControl & MIXERCONTROL_CONTROLF_UNIFORM) == MIXERCONTROL_CONTROLF_UNIFORM);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private static bool HasMultipleItemsPerChannel(tagMIXERCONTROLW* control)
        {
            return ((control->fdwControl & MIXERCONTROL_CONTROLF_MULTIPLE) == MIXERCONTROL_CONTROLF_MULTIPLE);
        }
    }
}
