// The waveIn buffers of a DeviceVolumeListener, kept in a WaveInHelper: the device at 4, the current
// header index at 12, the prepared flag at 20, 16 buffer pointers from 24 and 16 header pointers from 88.
internal partial class NativeModule
{
  private const uint GMEM_FIXED_ZEROINIT = 0x0040u;
  private const uint WaveHeaderSize = 32u;

  /// <summary>
  /// Binds the helper to the opened device and allocates its 16 buffers of size bytes, each with a
  /// header pointing at it. Returns 0, with everything freed again, when memory runs out.
  /// </summary>
  internal static unsafe int OpenWaveIn(WaveInHelper* self, HWAVEIN__* waveIn, uint size)
  {
    *(HWAVEIN__**)((nint)self + 4) = waveIn;
    *(int*)((nint)self + 12) = 0;
    *(int*)((nint)self + 20) = 0;
    void** buffers = (void**)((nint)self + 24);
    wavehdr_tag** headers = (wavehdr_tag**)((nint)self + 88);
    for (int index = 0; index < 16; index++)
    {
      buffers[index] = GlobalLock(GlobalAlloc(GMEM_FIXED_ZEROINIT, size));
      headers[index] = (wavehdr_tag*)GlobalLock(GlobalAlloc(GMEM_FIXED_ZEROINIT, WaveHeaderSize));
      if (buffers[index] == null || headers[index] == null)
      {
        FreeWaveBuffers(self);
        ClearWaveHeaders(self);
        return 0;
      }
      headers[index]->lpData = (sbyte*)buffers[index];
      headers[index]->dwBufferLength = size;
    }
    return 1;
  }

  /// <summary>Queues the next header's buffer on the device; 1 when the device took it.</summary>
  internal static unsafe int AddBuffer(WaveInHelper* self)
  {
    wavehdr_tag* header = NextWaveHeader(self);
    return waveInAddBuffer(*(HWAVEIN__**)((nint)self + 4), header, WaveHeaderSize) == 0u ? 1 : 0;
  }
}
