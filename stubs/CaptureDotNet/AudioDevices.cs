// Stand-in for the engine's audio-device contracts (CaptureDotNet.AudioDevices): the microphone list the
// recorder UI shows, each entry asking its device to start and stop reporting levels.
using System.Collections.Generic;

namespace CaptureDotNet.AudioDevices
{
    public delegate void VolumeReportingStatusChangedDelegate();

    public interface IAudioDevices
    {
        List<AudioDeviceContainer> GetAudioDevices();
        List<AudioDeviceContainer> GetAvailableAudioDevices();
    }

    /// <summary>One microphone in the recorder UI: its name, id, availability and live level.</summary>
    public class AudioDeviceContainer
    {
        public string Name { get; set; }
        public bool Available { get; set; }
        public int AudioId { get; set; }

        /// <summary>The level, 0 to 100, last reported before recording starts.</summary>
        public int PreRecordingVolumeLevel { get; private set; }

        public event VolumeReportingStatusChangedDelegate StartReportingVolume;
        public event VolumeReportingStatusChangedDelegate StopReportingVolume;

        /// <summary>Asks the microphone to report its level, as the recorder UI does while it shows the list.</summary>
        public void StartVolumeReporting()
        {
            StartReportingVolume?.Invoke();
        }

        /// <summary>Asks the microphone to stop reporting its level.</summary>
        public void StopVolumeReporting()
        {
            StopReportingVolume?.Invoke();
        }

        public void UpdatePreRecordingVolumeLevel(int volume)
        {
            PreRecordingVolumeLevel = volume;
        }
    }
}
