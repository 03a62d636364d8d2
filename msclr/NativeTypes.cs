// Native types of the capture engine, the C++ runtime, STL, ATL and MFC, as the module's code sees them.
// Those used only through pointers are empty: the code reads and writes them at fixed offsets (32-bit
// layouts). Those whose fields are read carry their real layout.
using System.Runtime.InteropServices;


/// <summary>
/// The Size setting gives this field-less struct the 16 bytes of a GUID, so sizeof and pointer
/// steps over GUID arrays match the native layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID { }
internal struct IUnknown { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HICON__ { }
internal struct HWAVEIN__ { }
internal struct HMIXER__ { }
internal struct HMIXEROBJ__ { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _EXCEPTION_POINTERS { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct _s__ThrowInfo { }
internal struct tagVARIANT { }
internal struct _bstr_t
{
    /// <summary>
    /// Nested types keep the native C++ naming, so the inner type is written _bstr_t.Data_t.
    /// </summary>
    internal struct Data_t { }
}
internal struct _variant_t { }
internal struct IPropertyStore { }
internal struct IMMDeviceEnumerator { }
internal struct CArchive { }
internal struct CDumpContext { }
internal struct PostDllMain { }
internal struct PostRawDllMain { }
internal struct ManagedHandle { }
internal struct ManagedTutorial { }
internal struct CUnmanagedTutorial { }
internal struct CUnmanagedRecorderUI { }
internal struct CUnmanagedAudioDeviceWrapper { }
internal struct COneClick { }
internal struct AudioDevice { }
/// <summary>
/// The offsets in this helper leave no gaps: 16 buffer pointers of 4 bytes from offset 24 end at
/// 88, where the 16 header pointers begin, and those end at 152.
/// </summary>
internal struct WaveInHelper { }
/// <summary>A CString: one 4-byte handle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CString { }
internal struct NativeWideString { }
internal struct StringAllocator { }
internal struct WideCharAllocator { }
internal struct GuidAllocator { }
internal struct GuidIconStringTupleAllocator { }
internal struct NativeValueCopier { }
internal struct OneClickWindowRoot { }
internal struct InstructionPageRoot { }
internal struct RecordingUIRoot { }
internal struct DelegateProxyRoot { }
internal struct AudioDeviceArray { }

/// <summary>WAVEFORMATEX: 18 bytes, packed.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct tWAVEFORMATEX
{
    public ushort wFormatTag;
    public ushort nChannels;
    public uint nSamplesPerSec;
    public uint nAvgBytesPerSec;
    public ushort nBlockAlign;
    public ushort wBitsPerSample;
    /// <summary>
    /// The number of extra format bytes that follow the 18-byte structure.
    /// </summary>
    public ushort cbSize;
}

/// <summary>WAVEHDR (32-bit): one buffer handed to the waveIn device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct wavehdr_tag
{
    /// <summary>
    /// With 4-byte pointers, the eight 4-byte fields total 32 bytes. That is the WaveHeaderSize
    /// that OpenWaveIn allocates per header and passes to waveInAddBuffer.
    /// </summary>
    public sbyte* lpData;
    /// <summary>
    /// OpenWaveIn sets this to the size of the buffer that lpData points at.
    /// </summary>
    public uint dwBufferLength;
    /// <summary>
    /// The device fills this with the bytes actually captured, which can be fewer than
    /// dwBufferLength.
    /// </summary>
    public uint dwBytesRecorded;
    public uint dwUser;
    public uint dwFlags;
    public uint dwLoops;
    /// <summary>
    /// Links headers that the driver itself chains; reserved is likewise for the driver.
    /// </summary>
    public wavehdr_tag* lpNext;
    public uint reserved;
}

/// <summary>WAVEINCAPSW: the device's product name among its capabilities.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagWAVEINCAPSW
{
    public ushort wMid;
    public ushort wPid;
    public uint vDriverVersion;
    /// <summary>
    /// Offsets are 0 and 2 for the IDs, 4 for the version and 8 for this 32-character UTF-16 name
    /// (64 bytes). That puts dwFormats at 72, and the whole structure comes to 80 bytes.
    /// </summary>
    public fixed char szPname[32];
    public uint dwFormats;
    public ushort wChannels;
    public ushort wReserved1;
}

/// <summary>MIXERCONTROLW: type at +8 and flags at +12.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct tagMIXERCONTROLW
{
    /// <summary>
    /// Mixer calls read cbStruct as the size of the structure, 228 bytes here: five uints (20), the
    /// two names (32 and 128) and the two 24-byte blocks.
    /// </summary>
    public uint cbStruct;
    public uint dwControlID;
    public uint dwControlType;
    public uint fdwControl;
    public uint cMultipleItems;
    public fixed char szShortName[16];
    public fixed char szName[64];
    /// <summary>
    /// Six uints that hold the control's minimum and maximum, signed or unsigned, followed by
    /// reserved space.
    /// </summary>
    public fixed uint Bounds[6];
    /// <summary>
    /// Six uints that hold the step count or custom data size, followed by reserved space.
    /// </summary>
    public fixed uint Metrics[6];
}

/// <summary>
/// The values are 0, 1 and 2. A static field of this type, such as __native_startup_state,
/// therefore starts as __uninitialized before any code assigns it.
/// </summary>
internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

/// <summary>The recorder's states that the engine hands to the recording UI.</summary>
internal enum CaptureState
{
    /// <summary>
    /// Reset is 0, so a CaptureState that has never been assigned reads as Reset.
    /// </summary>
    Reset,
    Countdown,
    Capturing,
    Paused,
    Stopped
}

internal static class CVMDetection
{
    /// <summary>
    /// None is this enum's only member and has the value 0.
    /// </summary>
    internal enum VirtualizationFeature
    {
        None
    }
}

namespace std
{
    using System.Runtime.InteropServices;

    internal struct exception { }
    internal struct runtime_error { }
    internal struct system_error { }
    /// <summary>
    /// Nested as ios_base.failure to match the C++ name.
    /// </summary>
    internal struct ios_base
    {
        internal struct failure { }
    }
    /// <summary>
    /// Nested as locale.facet to match the C++ name.
    /// </summary>
    internal struct locale
    {
        internal struct facet { }
    }
    internal struct _Exception_ptr { }
    internal struct _Container_base0 { }
    internal struct _Container_base12 { }
    internal struct _Iterator_base0 { }
    internal struct _Iterator_base12 { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct dd { }
    internal struct WideStringValue { }
    // Iterators: one 4-byte pointer, passed by value.
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct GuidVectorIterator { }
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct StringVectorIterator { }
    internal struct GuidVector { }
    internal struct StringVector { }
    internal struct GuidVectorValue { }
    internal struct StringVectorValue { }
    internal struct GuidVectorConstIterator { }
    internal struct StringVectorConstIterator { }
    internal struct GuidIconStringTupleVector { }
    internal struct GuidIconStringTupleVectorValue { }

    namespace tr1
    {
        internal struct _Ignore { }
        internal struct _Nil { }
        internal struct EmptyTuple { }
        internal struct GuidIconStringTuple { }
        internal struct GuidIconStringTie { }
        internal struct jf { }
        internal struct jg { }
        internal struct IconStringTuple { }
        internal struct StringTie { }
        internal struct StringTuple { }
    }
}

namespace ATL
{
    internal struct CAtlReleaseManagedClassFactories { }
    internal struct CComBSTR { }
    internal struct CComCriticalSection { }
    internal struct CComVariant { }
    internal struct CFileTimeSpan { }
    internal struct CHandle { }
    internal struct CRegKey { }
    internal struct IAtlStringMgr { }
    internal struct bq { }
    internal struct dq { }
    internal struct dr { }
    internal struct em { }
    internal struct en { }
    internal struct CComPtrPropertyStore { }
    internal struct NoAddRefReleasePropertyStore { }
    internal struct CComPtrDeviceEnumerator { }
    internal struct NoAddRefReleaseDeviceEnumerator { }
    internal struct CSimpleStringT { }
}

namespace msclr
{
    /// <summary>
    /// Each AutoRoot is declared separately from the Root struct that
    /// NativeModule.ManagedHandle-style code reaches through pointers.
    /// </summary>
    internal struct OneClickWindowAutoRoot { }
    internal struct InstructionPageAutoRoot { }
    internal struct RecordingUIAutoRoot { }

    namespace interop.details
    {
        internal struct CharBuffer { }
    }

    namespace delegate_map.@internal
    {
        internal struct DelegateProxyFactory { }
    }
}

namespace CaptureInterop
{
    /// <summary>
    /// These two are public, unlike the surrounding interop structs.
    /// </summary>
    public struct ICaptureController { }
    public struct IProfileManager { }
    internal struct IOneClick { }
    internal struct CDialogInterop { }
    internal struct CSimpleProfile { }
}

namespace SnagitCommonInterop
{
    internal struct IMessageCenter { }
}

namespace SOLVOFENUtl
{
    internal struct SOLVOFENLanguage { }
}
