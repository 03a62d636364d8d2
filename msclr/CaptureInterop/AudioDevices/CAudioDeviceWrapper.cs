/*
 * Adapts the native device list to the IAudioDevices interface. Each MasterAudioDevice from
 * AudioSystemHelper becomes an AudioDeviceContainer whose volume events are wired both ways to it.
 * GetAvailableAudioDevices builds on GetAudioDevices and filters out unavailable entries. Dispose
 * does no cleanup beyond suppressing finalization.
 */
using System;
using System.Collections.Generic;
using CaptureDotNet.AudioDevices;
using System.Runtime.InteropServices;

namespace CaptureInterop.AudioDevices
{
    public class CAudioDeviceWrapper : IAudioDevices, IDisposable
    {
        private bool _bAllowBuildingDeviceList;

        public CAudioDeviceWrapper([MarshalAs(UnmanagedType.U1)] bool dontAllowDevices)
        {
            // Devices are listed only when they are not disallowed. Passing true always yields an
            // empty list.
            _bAllowBuildingDeviceList = (dontAllowDevices == false);
        }

        public virtual List<AudioDeviceContainer> GetAudioDevices()
        {
            List<AudioDeviceContainer> result = new List<AudioDeviceContainer>();
            if (_bAllowBuildingDeviceList)
            {
                // Every call enumerates the hardware again and returns new container objects, so
                // containers from earlier calls stay linked only to their own device objects.
                List<MasterAudioDevice> refMasterAudioDeviceList = AudioSystemHelper.GetAudioDevices();
                foreach (MasterAudioDevice masterAudioDevice in refMasterAudioDeviceList)
                {
                    AudioDeviceContainer audioDeviceContainer = new AudioDeviceContainer();
                    // The display name puts the source first and the trimmed device name in
                    // parentheses: source "Line In" and device "Device 1 " give "Line In (Device
                    // 1)".
                    String strName = masterAudioDevice.SelectedSourceName + " (" + masterAudioDevice.DeviceName.Trim() + ")";
                    audioDeviceContainer.Name = strName;
                    // Volume readings flow from the device to the container, while the container's
                    // start and stop requests drive the device's background listener.
                    masterAudioDevice.VolumeUpdated += audioDeviceContainer.UpdatePreRecordingVolumeLevel;
                    audioDeviceContainer.StartReportingVolume += new VolumeReportingStatusChangedDelegate(masterAudioDevice.StartVolumeListening);
                    audioDeviceContainer.StopReportingVolume += new VolumeReportingStatusChangedDelegate(masterAudioDevice.StopVolumeListening);
                    audioDeviceContainer.Available = masterAudioDevice.DeviceAvailable;
                    audioDeviceContainer.AudioId = masterAudioDevice.DeviceID;
                    result.Add(audioDeviceContainer);
                }
            }
            return (result);
        }

        public virtual List<AudioDeviceContainer> GetAvailableAudioDevices()
        {
            List<AudioDeviceContainer> refAudioDeviceContainerList = GetAudioDevices();
            List<AudioDeviceContainer> refTmpAudioDeviceContainerList = new List<AudioDeviceContainer>();
            foreach (AudioDeviceContainer audioDeviceContainer in refAudioDeviceContainerList)
            {
                // Unavailable entries are collected first and removed in a second pass, because
                // removing from a List inside its own foreach throws InvalidOperationException.
                if (!audioDeviceContainer.Available)
                {
                    refTmpAudioDeviceContainerList.Add(audioDeviceContainer);
                }
            }

            foreach (AudioDeviceContainer container in refTmpAudioDeviceContainerList)
            {
                refAudioDeviceContainerList.Remove(container);
            }

            return (refAudioDeviceContainerList);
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
