using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CaptureInterop.AudioDevices
{
    /// <summary>
    /// One waveIn input device, found by its index. It raises VolumeUpdated with percentage
    /// readings while a listener runs.
    /// </summary>
    public class MasterAudioDevice
    {
        private string _deviceName;
        private string _selectedSourceName;
        private string _deviceKey;
        private bool _deviceAvailable;
        private int _volumeLevel;
        private int _deviceIndex;
        private int _deviceId;
        private VolumeUpdatedDelegate _volumeUpdated;

        /// <summary>
        /// When this is true, listening will stop
        /// </summary>
        public bool Canceled;

        /// <summary>
        /// The add and remove accessors are synchronized, so subscribing from the UI thread while a
        /// listener thread reads the handler does not lose a subscription.
        /// </summary>
        public virtual event VolumeUpdatedDelegate VolumeUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _volumeUpdated = (VolumeUpdatedDelegate)Delegate.Combine(_volumeUpdated, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _volumeUpdated = (VolumeUpdatedDelegate)Delegate.Remove(_volumeUpdated, value); }
        }

        public MasterAudioDevice(int deviceIndex)
        {
            // A new device starts as unavailable until its builder sets DeviceAvailable.
            _deviceAvailable = false;
            _deviceIndex = deviceIndex;
        }

        public void RunVolumeListener()
        {
            DeviceVolumeListener volumeListener = new DeviceVolumeListener(_deviceIndex, this);
            volumeListener.RunListener();
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string SelectedSourceName
        {
            get { return _selectedSourceName; }
            set { _selectedSourceName = value; }
        }

        public string DeviceKey
        {
            get { return _deviceKey; }
            set { _deviceKey = value; }
        }

        public bool DeviceAvailable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _deviceAvailable; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _deviceAvailable = value; }
        }

        public int DeviceID
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        /// <summary>
        /// Set the latest and greatest volume value
        /// </summary>
        /// <param name="newVolume"></param>
        public void UpdateVolume(int newVolume)
        {
            raise_VolumeUpdated(newVolume);
        }

        protected virtual void raise_VolumeUpdated(int volume)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // cannot turn it null between the check and the call.
            VolumeUpdatedDelegate handler = _volumeUpdated;
            if (handler != null)
            {
                handler(volume);
            }
        }

        public void StartVolumeListening()
        {
            // Each call starts a new background listener. Calling it twice runs two listeners on
            // the same device. A stopped device's flag is cleared first, so it reports again.
            Canceled = false;
            DeviceVolumeListener volumeListener = new DeviceVolumeListener(_deviceIndex, this);
            volumeListener.RunListener();
        }

        public void StopVolumeListening()
        {
            // Stopping only sets the flag, so the listener ends whenever it next checks Canceled.
            // StartVolumeListening clears it again.
            Canceled = true;
        }
    }
}
