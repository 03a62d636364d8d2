namespace CaptureInterop.AudioDevices
{
    /// <summary>A new microphone level, 0 to 100.</summary>
    public delegate void VolumeUpdatedDelegate(int volume);
}
