/*
 * Connects native and managed code for the recorder, one-click and tutorial UI. It wraps Win32,
 * winmm, OLE, CRT, MFC and ATL entry points, and it edits native strings, vectors, tuples and COM
 * wrappers through raw byte offsets that assume 4-byte pointers. Native objects reach their
 * managed WPF windows and view models through GCHandle slots at fixed offsets, reading each
 * handle's Target whenever they need it. Module lifetime is tracked by counting app domains and by
 * storing a stage message in a GCHandle, so a failed load reports the stage it reached. Exit
 * callbacks sit in growable arrays whose bounds are kept encoded, and _atexit_helper changes them
 * only while it holds a reference-counted monitor lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using CaptureDotNet;
using CaptureDotNet.RecorderUI;
using CaptureDotNet.Tutorial;

internal partial class NativeModule
{
  /// <summary>
  /// FixedAddressValueType gives each of these statics a fixed address for its lifetime, so native
  /// code can hold a pointer to it. OnAppDomainUnload uses Interlocked.Exchange to flip UnloadGuard
  /// from 0 to 1, so its cleanup runs at most once until ResetExitGuard clears the guard.
  /// </summary>
  [FixedAddressValueType]
  internal static int UnloadGuard;
  /// <summary>
  /// These are progress states for the module's stages. The Reset methods further down set each of
  /// them back to NotStarted.
  /// </summary>
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State ShutdownState;
  [FixedAddressValueType]
  internal static bool IsStarted;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State LoadState;
  /// <summary>
  /// OnAppDomainUnload does nothing while this is 0. ResetUnloadRegistered clears it.
  /// </summary>
  [FixedAddressValueType]
  internal static int UnloadRegistered;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State InitState;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State CleanupState;
  /// <summary>
  /// Capacity of the app-domain exit list, counted in entries rather than bytes.
  /// _initatexit_app_domain starts it at 32, which is what a 128-byte block holds at 4 bytes per
  /// entry.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  /// <summary>
  /// Begin and end of the app-domain exit list, stored as values already passed through
  /// EncodePointer. They start out equal, which means the list is empty, and they must be decoded
  /// before they are used as addresses.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_app_domain;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_app_domain;
  /// <summary>
  /// Pointer form of the GCHandle for the lock object. GetManagedHandleValue turns it back into a
  /// handle, and SetManagedHandleValue clears it before storing a new object.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void* ManagedHandle;
  /// <summary>
  /// Counts IncrementReference calls that no DecrementReference has matched yet. It is reset to 0
  /// whenever a new lock object is created.
  /// </summary>
  [FixedAddressValueType]
  internal static int ReferenceCount;

  /// <summary>
  /// EncodePointer and DecodePointer guard the exit-list bounds. _atexit_helper decodes both
  /// bounds, edits the list and then encodes them again, so the stored values are not the raw
  /// addresses.
  /// </summary>
  [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* DecodePointer(void* Ptr);

  [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _encoded_null();

  [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* EncodePointer(void* Ptr);

  /// <summary>
  /// Adds a reference to a locale facet. AssignLocale calls it after it shares the facet pointer,
  /// so each locale that points at the facet has its own count.
  /// </summary>
  [DllImport("msvcp100.dll", SetLastError = true, EntryPoint = "?_Incref@facet@locale@std@@QAEXXZ", CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void IncrefLocaleFacet(std.locale.facet* facet);

  /// <summary>
  /// FreeNarrowString, FreeNarrowBuffer and FreeBuffer all bind this same entry point under
  /// different parameter types. FreeCharBuffer uses it for blocks that came from AllocateRaw.
  /// </summary>
  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??_V@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void FreeNarrowString(sbyte* text);

  /// <summary>
  /// mixerOpen, mixerGetID and the waveIn functions are the standard winmm audio calls. They return
  /// a uint result where 0 means success, and PrepareWaveHeaders relies on that.
  /// </summary>
  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint mixerOpen(HMIXER__** mixer, uint deviceId, nint callback, nint instance, uint flags);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint mixerGetID(HMIXEROBJ__* mixerObject, uint* mixerId, uint flags);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* calloc(uint count, uint size);

  /// <summary>
  /// CoCreateInstance reports failure as a negative HRESULT, which is the sign that ThrowIfFailed
  /// tests.
  /// </summary>
  [DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int CoCreateInstance(_GUID* classId, IUnknown* outer, uint context, _GUID* interfaceId, void** instance);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInMessage(HWAVEIN__* waveIn, uint message, nint param1, nint param2);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInGetDevCapsW(uint deviceId, tagWAVEINCAPSW* caps, uint size);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern uint waveInGetNumDevs();

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??_V@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void FreeNarrowBuffer(sbyte* buffer);

  /// <summary>
  /// AllocateRaw and AllocateMemory bind different entry points. CreateOneClick and
  /// DestroyUnmanagedRecorder release AllocateMemory blocks with delete.
  /// </summary>
  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??_U@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* AllocateRaw(uint size);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern int __CxxQueryExceptionSize();

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __CxxExceptionFilter(void* exception, void* type, int adjectives, void* buildFrom);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* AllocateMemory(uint size);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??4exception@std@@QAEAAV01@ABV01@@Z", CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe std.exception* AssignException(std.exception* self, std.exception* other);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void _CxxThrowException(void* exception, _s__ThrowInfo* throwInfo);

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* memmove(void* destination, void* source, uint count);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "?__ExceptionPtrCopy@@YAXPAXPBX@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void __ExceptionPtrCopy(void* destination, void* source);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??_V@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void FreeBuffer(void* buffer);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void delete(void* pointer);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??1exception@std@@UAE@XZ", CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DestroyException(std.exception* self);

  /// <summary>
  /// ConstructException takes the address of a pointer to the message text, not the text itself.
  /// </summary>
  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "??0exception@std@@QAE@ABQBD@Z", CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe std.exception* ConstructException(std.exception* self, sbyte** message);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int CloseHandle(void* handle);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInClose(HWAVEIN__* waveIn);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInReset(HWAVEIN__* waveIn);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void Sleep(uint milliseconds);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInOpen(HWAVEIN__** waveIn, uint deviceId, tWAVEFORMATEX* format, void* callback, nint instance, uint flags);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint WaitForSingleObject(void* handle, uint milliseconds);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInStart(HWAVEIN__* waveIn);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* CreateEventW(_SECURITY_ATTRIBUTES* attributes, int manualReset, int initialState, char* name);

  /// <summary>
  /// Invalidates a container's iterators. The vector helpers call it before they reassign or free
  /// their storage.
  /// </summary>
  [DllImport("msvcp100.dll", SetLastError = true, EntryPoint = "?_Orphan_all@_Container_base0@std@@QAEXXZ", CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void OrphanAllIterators(std._Container_base0* container);

  /// <summary>
  /// Writes a new copy of source into the slot at self. The vector, tuple and profile copy helpers
  /// call it once for each 4-byte CString slot.
  /// </summary>
  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe CString* CopyConstructString(CString* self, CString* source);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe CString* AssignString2(CString* self, CString* source);

  /// <summary>
  /// Drops the string held in a CString slot. The destroy helpers call it for each slot before the
  /// array itself is freed.
  /// </summary>
  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void ReleaseString(CString* self);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe CString* ConstructString(CString* self);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe char* GetStringPointer(ATL.CSimpleStringT* self);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int CompareString(CString* self, char* other);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe char* GetStringPointerWide(ATL.CSimpleStringT* self);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int WideCharToMultiByte(uint codePage, uint flags, char* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern unsafe bool IsEmptyString(ATL.CSimpleStringT* self);

  [DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int VariantCopy(tagVARIANT* destination, tagVARIANT* source);

  [DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void VariantInit(tagVARIANT* variant);

  /// <summary>
  /// This is the failure path for ThrowIfFailed and AssignVariant, and both call it only with a
  /// negative code.
  /// </summary>
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _com_issue_error(int hr);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe CString* AssignChars(CString* self, char* text, int length);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int GetStringLength(ATL.CSimpleStringT* self);

  /// <summary>
  /// Used on the reference count at byte 8 of a _bstr_t data block.
  /// </summary>
  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int InterlockedIncrement(int* value);

  [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int DestroyIcon(HICON__* icon);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static extern bool IsVirtualizationFeatureEnabled(CVMDetection.VirtualizationFeature feature);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void ResetSolvofenLanguage(SOLVOFENUtl.SOLVOFENLanguage* language);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe SOLVOFENUtl.SOLVOFENLanguage* CopySolvofenLanguage(SOLVOFENUtl.SOLVOFENLanguage* language);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe CString* ConstructStringFromChars(CString* self, char* text);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe ATL.IAtlStringMgr* AfxGetStringManager();

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe ATL.CSimpleStringT* InitStringWithManager(ATL.CSimpleStringT* self, ATL.IAtlStringMgr* manager);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void ReleaseStringBuffer(ATL.CSimpleStringT* self);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section);

  /// <summary>
  /// SysStringByteLen and SysAllocStringByteLen copy a BSTR by its byte count, so odd lengths and
  /// embedded zero characters survive the copy in AssignComBstr and CopyComBstr.
  /// </summary>
  [DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint SysStringByteLen(char* text);

  /// <summary>
  /// AfxThrowOleException, AfxThrowMemoryException and AfxThrowInvalidArgException are where
  /// ThrowOleError, AfxCrtErrorCheck and SafeMemoryCopy send error codes.
  /// </summary>
  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void AfxThrowOleException(int hr);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void AfxThrowMemoryException();

  [DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe char* SysAllocStringByteLen(sbyte* text, uint length);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void AfxThrowInvalidArgException();

  /// <summary>
  /// Returns a CRT error code, which SafeMemoryCopy maps onto the Afx exceptions.
  /// </summary>
  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int memcpy_s(void* destination, uint destinationSize, void* source, uint count);

  /// <summary>
  /// FreeWaveBuffers releases the wave memory blocks, unlocking each one before it frees it.
  /// </summary>
  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* GlobalFree(void* memory);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int GlobalUnlock(void* memory);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInUnprepareHeader(HWAVEIN__* waveIn, wavehdr_tag* header, uint size);

  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInAddBuffer(HWAVEIN__* waveIn, wavehdr_tag* header, uint size);

  /// <summary>
  /// A header must be prepared before waveInAddBuffer can queue it. PrepareWaveHeaders prepares all
  /// 16 headers.
  /// </summary>
  [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe uint waveInPrepareHeader(HWAVEIN__* waveIn, wavehdr_tag* header, uint size);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* GlobalLock(void* memory);

  [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* GlobalAlloc(uint flags, uint size);

  /// <summary>
  /// InternalDllMain and RawDllMain take a DllMain-style reason: 1 on attach and 0 on detach. The
  /// PostDllMain helpers pass exactly these two values.
  /// </summary>
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int InternalDllMain(HINSTANCE__* instance, uint reason, void* reserved);

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern int AfxIsModuleDll();

  [DllImport("mfc100u.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe HINSTANCE__* AfxGetInstanceHandleHelper();

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int RawDllMain(HINSTANCE__* instance, uint reason, void* reserved);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe void* _getFiberPtrId();

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _amsg_exit(int code);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void __security_init_cookie();

  /// <summary>
  /// Runs the CRT's exit processing without ending the process. RunModuleExitCallback calls it only
  /// when native startup was done from the constructor.
  /// </summary>
  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void _cexit();

  [DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

  [DllImport("msvcr100.dll", SetLastError = true, EntryPoint = "?terminate@@YAXXZ", CallingConvention = CallingConvention.Cdecl)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  internal static extern void terminate();

  /// <summary>
  /// Hands the copy of the exception_ptr to __ExceptionPtrCopy and returns self so assignments can
  /// chain.
  /// </summary>
  [SpecialName]
  internal static unsafe std._Exception_ptr* CopyExceptionPtr(std._Exception_ptr* self, std._Exception_ptr* _Rhs)
  {
    __ExceptionPtrCopy(self, _Rhs);
    return self;
  }

  /// <summary>
  /// The count is in UTF-16 code units, and shifting it left by one turns it into bytes, so 5
  /// characters move 10 bytes. memmove allows the two ranges to overlap.
  /// </summary>
  internal static unsafe char* MoveWideChars(char* _First1, char* _First2, uint _Count)
  {
    return (char*)memmove(_First1, _First2, _Count << 1);
  }

  /// <summary>
  /// Copies one UTF-16 code unit as a raw 16-bit value.
  /// </summary>
  internal static unsafe void CopyWideChar(char* _Left, char* _Right)
  {
    *(ushort*)_Left = *(ushort*)_Right;
  }

  /// <summary>
  /// Copies only the first 4 bytes of the parent, and only when a parent is given. With a null
  /// parent the iterator keeps whatever it held.
  /// </summary>
  internal static unsafe void CopyIteratorBase(std._Iterator_base12* self, std._Container_base12* _Parent)
  {
    if (_Parent != null)
    {
      *(int*)self = *(int*)_Parent;
    }
  }

  /// <summary>
  /// The type has no data, so assignment has nothing to copy and just returns self. The other empty
  /// Assign and Init helpers follow the same pattern.
  /// </summary>
  [SpecialName]
  internal static unsafe std.dd* AssignEmptyBase(std.dd* self, std.dd* other)
  {
    return self;
  }

  /// <summary>
  /// The object is passed as a std.exception at the same address, and only that base destructor
  /// runs. DestroySystemError and DestroyIosFailure do the same.
  /// </summary>
  internal static unsafe void DestroyRuntimeError(std.runtime_error* self)
  {
    DestroyException((std.exception*)self);
  }

  /// <summary>
  /// The facet pointer is the first field of a locale. It is shared and then its count is
  /// incremented, so the facet is counted once for each locale that points at it.
  /// </summary>
  [SpecialName]
  internal static unsafe std.locale* AssignLocale(std.locale* self, std.locale* _Right)
  {
    std.locale.facet* facet = *(std.locale.facet**)_Right;
    *(std.locale.facet**)self = facet;
    IncrefLocaleFacet(facet);
    return self;
  }

  internal static unsafe void DestroySystemError(std.system_error* self)
  {
    DestroyException((std.exception*)self);
  }

  internal static unsafe void DestroyIosFailure(std.ios_base.failure* self)
  {
    DestroyException((std.exception*)self);
  }

  /// <summary>
  /// NativeWideString layout: the characters or a heap pointer at 0, the size at 16 and the
  /// capacity at 20. Capacity 7, size 0 and a zero first character make the empty inline state.
  /// That state is set first, so AssignWideString starts from an empty string and is given position
  /// 0 and count uint.MaxValue.
  /// </summary>
  [SpecialName]
  internal static unsafe NativeWideString* AssignSmallString(NativeWideString* self, NativeWideString* _Right)
  {
    *(int*)((nint)self + 20) = 7;
    *(int*)((nint)self + 16) = 0;
    *(short*)self = 0;
    AssignWideString(self, _Right, 0u, uint.MaxValue);
    return self;
  }

  /// <summary>
  /// A capacity of 8 or more means the text is in a heap block pointed to by the first field, so
  /// that block is freed before the string goes back to the empty inline state. For example,
  /// capacity 15 frees the block, while capacity 7 frees nothing.
  /// </summary>
  internal static unsafe void ResetSmallString(NativeWideString* self)
  {
    if (8u <= (uint)(*(int*)((nint)self + 20)))
    {
      delete(*(void**)self);
    }
    *(int*)((nint)self + 20) = 7;
    *(int*)((nint)self + 16) = 0;
    *(short*)self = 0;
  }

  /// <summary>
  /// Clears the pointer field at offset 0 and returns self. ResetDq, ResetDr and ResetEm do the
  /// same.
  /// </summary>
  internal static unsafe ATL.bq* ResetBq(ATL.bq* self)
  {
    *(int*)self = 0;
    return self;
  }

  internal static unsafe ATL.en* GetEmPointer(ATL.em* self)
  {
    return *(ATL.en**)self;
  }

  internal static unsafe ATL.dq* ResetDq(ATL.dq* self)
  {
    *(int*)self = 0;
    return self;
  }

  /// <summary>
  /// Returns the address of the pointer slot itself, for use as an out parameter.
  /// GetPropertyStorePointer instead reads the pointer stored in that slot.
  /// </summary>
  internal static unsafe IPropertyStore** GetPropertyStoreAddress(ATL.CComPtrPropertyStore* self)
  {
    return (IPropertyStore**)self;
  }

  internal static unsafe ATL.NoAddRefReleasePropertyStore* GetPropertyStorePointer(ATL.CComPtrPropertyStore* self)
  {
    return *(ATL.NoAddRefReleasePropertyStore**)self;
  }

  internal static unsafe ATL.dr* ResetDr(ATL.dr* self)
  {
    *(int*)self = 0;
    return self;
  }

  /// <summary>
  /// Same split as the property-store pair: this returns the address of the slot, while
  /// GetDeviceEnumeratorPointer returns the enumerator pointer stored in it.
  /// </summary>
  internal static unsafe IMMDeviceEnumerator** GetDeviceEnumeratorAddress(ATL.CComPtrDeviceEnumerator* self)
  {
    return (IMMDeviceEnumerator**)self;
  }

  internal static unsafe ATL.NoAddRefReleaseDeviceEnumerator* GetDeviceEnumeratorPointer(ATL.CComPtrDeviceEnumerator* self)
  {
    return *(ATL.NoAddRefReleaseDeviceEnumerator**)self;
  }

  [SpecialName]
  internal static unsafe NativeValueCopier* AssignValueCopier(NativeValueCopier* self, NativeValueCopier* other)
  {
    return self;
  }

  /// <summary>
  /// Reads the length at offset 16, counted in characters and not including the terminator that
  /// SetSmallStringSize writes.
  /// </summary>
  internal static unsafe uint GetSmallStringSize(NativeWideString* self)
  {
    return (uint)(*(int*)((nint)self + 16));
  }

  internal static unsafe std.WideStringValue* InitWideStringValue(std.WideStringValue* self, WideCharAllocator* _Al)
  {
    return self;
  }

  internal static unsafe void DestroyWideStringValue(std.WideStringValue* self)
  {
  }

  [SpecialName]
  internal static unsafe WideCharAllocator* AssignReferenceCopier(WideCharAllocator* self, WideCharAllocator* other)
  {
    return self;
  }

  internal static unsafe ATL.em* ResetEm(ATL.em* self)
  {
    *(int*)self = 0;
    return self;
  }

  internal static unsafe ATL.CComPtrPropertyStore* ResetPropertyStorePointer(ATL.CComPtrPropertyStore* self)
  {
    *(int*)self = 0;
    return self;
  }

  internal static unsafe ATL.CComPtrDeviceEnumerator* ResetDeviceEnumeratorPointer(ATL.CComPtrDeviceEnumerator* self)
  {
    *(int*)self = 0;
    return self;
  }

  /// <summary>
  /// Stores the new length, then writes a zero character at that index in whichever buffer is
  /// active. For example, with capacity 7 a new size of 3 puts the terminator at byte 6 of the
  /// inline buffer, and with capacity 15 it goes at byte 6 of the heap block. The active buffer
  /// must hold at least _Newsize + 1 characters.
  /// </summary>
  internal static unsafe void SetSmallStringSize(NativeWideString* self, uint _Newsize)
  {
    *(int*)((nint)self + 16) = (int)_Newsize;
    char* buffer;
    if (8u <= (uint)(*(int*)((nint)self + 20)))
    {
      buffer = *(char**)self;
    }
    else
    {
      buffer = (char*)self;
    }
    *(short*)((int)(_Newsize * 2u) + (nint)buffer) = 0;
  }

  /// <summary>
  /// The count is not used; the block is simply passed to delete.
  /// </summary>
  internal static unsafe void FreeWideBuffer(WideCharAllocator* self, char* _Ptr, uint count)
  {
    delete(_Ptr);
  }

  /// <summary>
  /// Fixed limit of 2147483646, one below the 2147483647 that GetWideStringMaxSize reports.
  /// </summary>
  internal static unsafe uint GetSmallStringMaxSize(NativeWideString* self)
  {
    return 2147483646u;
  }

  internal static unsafe char* AllocateWideBuffer(WideCharAllocator* self, uint _Count)
  {
    return AllocateWideChars(_Count, 0);
  }

  internal static unsafe uint GetWideStringMaxSize(WideCharAllocator* self)
  {
    return 2147483647u;
  }

  /// <summary>
  /// Same as MoveWideChars: N characters are moved as N * 2 bytes.
  /// </summary>
  internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N)
  {
    return (char*)memmove(_S1, _S2, _N << 1);
  }

  internal static unsafe CaptureInterop.IOneClick* AssignOneClick(CaptureInterop.IOneClick* self, CaptureInterop.IOneClick* other)
  {
    return self;
  }

  internal static unsafe void ResetIteratorBase(std._Iterator_base0* self, void* container)
  {
  }

  [SpecialName]
  internal static unsafe std.tr1.EmptyTuple* AssignTupleNil(std.tr1.EmptyTuple* self, std.tr1.EmptyTuple* other)
  {
    return self;
  }

  internal static unsafe std.tr1._Ignore* InitIgnore(std.tr1._Ignore* self)
  {
    return self;
  }

  /// <summary>
  /// Returns the negation of ProfilesEqual.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ProfilesDiffer(CaptureInterop.CSimpleProfile* self, CaptureInterop.CSimpleProfile* other)
  {
    return !ProfilesEqual(self, other);
  }

  /// <summary>
  /// Copies a CSimpleProfile member by member using its byte layout: an int at 0, a CString at 4,
  /// an int at 8, a GUID vector at 12, a string vector at 28, ints at 44 and 48, and CStrings at
  /// 52, 56 and 60. Strings go through CopyConstructString and the vectors through their assign
  /// helpers, so the copy owns its own strings and storage.
  /// </summary>
  internal static unsafe CaptureInterop.CSimpleProfile* CopySimpleProfile(CaptureInterop.CSimpleProfile* self, CaptureInterop.CSimpleProfile* other)
  {
    *(int*)self = *(int*)other;
    CopyConstructString((CString*)((nint)self + 4), (CString*)((nint)other + 4));
    *(int*)((nint)self + 8) = *(int*)((nint)other + 8);
    // AssignVectorBase reads the target's begin, end and capacity before reusing or freeing its
    // storage, so the target vector must already hold valid values, such as all zeros.
    AssignVectorBase((std.GuidVector*)((nint)self + 12), (std.GuidVector*)((nint)other + 12));
    AssignStringVector((std.StringVector*)((nint)self + 28), (std.StringVector*)((nint)other + 28));
    *(int*)((nint)self + 44) = *(int*)((nint)other + 44);
    *(int*)((nint)self + 48) = *(int*)((nint)other + 48);
    CopyConstructString((CString*)((nint)self + 52), (CString*)((nint)other + 52));
    CopyConstructString((CString*)((nint)self + 56), (CString*)((nint)other + 56));
    CopyConstructString((CString*)((nint)self + 60), (CString*)((nint)other + 60));
    return self;
  }

  /// <summary>
  /// Allocates 24 bytes and runs ConstructOneClick in place. If the allocation returns null, the
  /// result is null and no constructor runs. If the constructor throws, the finally frees the
  /// block, because constructed is still false at that point.
  /// </summary>
  internal static unsafe CaptureInterop.IOneClick* CreateOneClick()
  {
    COneClick* memory = (COneClick*)AllocateMemory(24u);
    bool constructed = false;
    COneClick* oneClick;
    try
    {
      if (memory != null)
      {
        oneClick = ConstructOneClick(memory);
      }
      else
      {
        oneClick = null;
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(memory);
      }
    }
    return (CaptureInterop.IOneClick*)oneClick;
  }

  /// <summary>
  /// Layout shared by the std.GuidVector helpers: begin at 0, end at 4, end of capacity at 8, allocator at
  /// 12. Elements are 16-byte GUIDs, so byte spans are shifted right by 4. Example: begin 0x1000
  /// and end 0x1030 give 3 elements.
  /// </summary>
  internal static unsafe std.GuidVector* ResetVectorBase(std.GuidVector* self)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  /// <summary>
  /// Invalidates the iterators and frees the GUID block if there is one, then zeroes all three
  /// pointers so the vector reads as empty. Unlike DestroyStringVector, no per-element call is
  /// made.
  /// </summary>
  internal static unsafe void ReleaseVectorBase(std.GuidVector* self)
  {
    if (*(int*)self != 0)
    {
      OrphanAllIterators((std._Container_base0*)self);
      delete(*(void**)self);
    }
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  /// <summary>
  /// Copies _Right into self in one of three ways, chosen by the element count, and skips
  /// self-assignment entirely. Example, with self holding 2 GUIDs and room for 4: copying 1
  /// overwrites in place; copying 3 overwrites 2 and then constructs 1 past the old end; copying 5
  /// frees the block and allocates room for exactly 5.
  /// </summary>
  internal static unsafe std.GuidVector* AssignVectorBase(std.GuidVector* self, std.GuidVector* _Right)
  {
    if (self != _Right)
    {
      OrphanAllIterators((std._Container_base0*)self);
      int rightEnd = *(int*)((nint)_Right + 4);
      int rightBegin = *(int*)_Right;
      // The byte span shifted right by 4 gives the element count, because each GUID is 16 bytes.
      int newCount = rightEnd - rightBegin >> 4;
      if (newCount == 0)
      {
        // An empty source clears self through ClearGuidVector instead of copying anything.
        ClearGuidVector(self);
      }
      else
      {
        int begin = *(int*)self;
        int oldCount = *(int*)((nint)self + 4) - begin >> 4;
        // When there are enough live elements, they are overwritten in place and end moves to
        // begin + newCount * 16.
        if ((uint)newCount <= (uint)oldCount)
        {
          CopyGuids((_GUID*)rightBegin, (_GUID*)rightEnd, (_GUID*)begin);
          *(int*)((nint)self + 4) = (*(int*)((nint)_Right + 4) - *(int*)_Right >> 4) * 16 + *(int*)self;
        }
        else if ((uint)newCount <= (uint)(*(int*)((nint)self + 8) - begin >> 4))
        {
          // middle marks the first source element that has no live slot to overwrite.
          // CopyGuidRange constructs the rest past the current end and returns the new end.
          _GUID* middle = (_GUID*)(oldCount * 16 + rightBegin);
          CopyGuids((_GUID*)rightBegin, middle, (_GUID*)begin);
          *(_GUID**)((nint)self + 4) = CopyGuidRange(self, middle, *(_GUID**)((nint)_Right + 4), *(_GUID**)((nint)self + 4));
        }
        else
        {
          // The capacity is too small, so the old block is freed before one sized to the source
          // count is allocated. If AllocateGuidVector returns false, nothing is copied.
          if (begin != 0)
          {
            delete((void*)begin);
          }
          uint capacity = (uint)(*(int*)((nint)_Right + 4) - *(int*)_Right >> 4);
          if (AllocateGuidVector(self, capacity))
          {
            *(_GUID**)((nint)self + 4) = CopyGuidRange(self, *(_GUID**)_Right, *(_GUID**)((nint)_Right + 4), *(_GUID**)self);
          }
        }
      }
    }
    return self;
  }

  /// <summary>
  /// Iterators are bare element pointers, so begin and end just copy the first and second fields of
  /// the vector.
  /// </summary>
  internal static unsafe std.GuidVectorIterator* GetVectorBegin(std.GuidVector* self, std.GuidVectorIterator* result)
  {
    *(int*)result = *(int*)self;
    return result;
  }

  internal static unsafe std.GuidVectorIterator* GetVectorEnd(std.GuidVector* self, std.GuidVectorIterator* result)
  {
    *(int*)result = *(int*)((nint)self + 4);
    return result;
  }

  internal static unsafe std.StringVector* ResetStringVector(std.StringVector* self)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  /// <summary>
  /// Passes the work to DestroyStringVector, which releases each string, frees the array and zeroes
  /// the fields.
  /// </summary>
  internal static unsafe void DestroyStringVectorItems(std.StringVector* self)
  {
    DestroyStringVector(self);
  }

  internal static unsafe _GUID* GetIteratorPointer(std.GuidVectorIterator* self)
  {
    return *(_GUID**)self;
  }

  /// <summary>
  /// Moves forward by one 16-byte GUID. Nothing checks the result against end.
  /// </summary>
  internal static unsafe std.GuidVectorIterator* AdvanceIterator(std.GuidVectorIterator* self)
  {
    *(int*)self = *(int*)self + 16;
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IteratorEquals(std.GuidVectorIterator* self, std.GuidVectorIterator* _Right)
  {
    return *(int*)self == *(int*)_Right;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IteratorNotEquals(std.GuidVectorIterator* self, std.GuidVectorIterator* _Right)
  {
    return !(*(int*)self == *(int*)_Right);
  }

  /// <summary>
  /// Allocates a normal GCHandle so the window stays reachable while only native code refers to it,
  /// and stores the handle's pointer value in the first field. FreeGcHandleWindow frees it.
  /// </summary>
  internal static unsafe msclr.OneClickWindowAutoRoot* InitGcHandleOneClick(msclr.OneClickWindowAutoRoot* self, OneClickWindow _ptr)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
    *(void**)self = handle.ToPointer();
    return self;
  }

  /// <summary>
  /// Capacity in elements is (end of storage - begin) &gt;&gt; 4. For example, begin 0x2000 and end
  /// of storage 0x2040 give 4.
  /// </summary>
  internal static unsafe uint GetVectorCapacity(std.GuidVector* self)
  {
    return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 4);
  }

  internal static unsafe uint GetVectorSize(std.GuidVector* self)
  {
    return (uint)(*(int*)((nint)self + 4) - *(int*)self >> 4);
  }

  internal static unsafe void DestroyGuidElements(std.GuidVector* self, _GUID* _First, _GUID* _Last)
  {
  }

  /// <summary>
  /// Takes the same steps as ReleaseVectorBase: invalidate the iterators, free the block if there
  /// is one, then zero the fields.
  /// </summary>
  internal static unsafe void ClearVectorStorage(std.GuidVector* self)
  {
    if (*(int*)self != 0)
    {
      OrphanAllIterators((std._Container_base0*)self);
      delete(*(void**)self);
    }
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  internal static unsafe std.GuidVectorValue* ResetGuidVectorValue(std.GuidVectorValue* self, GuidAllocator* _Al)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  internal static unsafe void DestroyGuidVectorValue(std.GuidVectorValue* self)
  {
  }

  internal static unsafe GuidAllocator* GetAllocatorRef(GuidAllocator* self)
  {
    return self;
  }

  [SpecialName]
  internal static unsafe GuidAllocator* AssignAllocatorRef(GuidAllocator* self, GuidAllocator* other)
  {
    return self;
  }

  /// <summary>
  /// The count is not used; the array goes to delete.
  /// </summary>
  internal static unsafe void FreeGuidArray(GuidAllocator* self, _GUID* _Ptr, uint count)
  {
    delete(_Ptr);
  }

  /// <summary>
  /// std.StringVector holds 4-byte string handles in the same begin, end and capacity layout, so byte spans
  /// shift right by 2.
  /// </summary>
  internal static unsafe uint GetStringVectorCapacity(std.StringVector* self)
  {
    return (uint)(*(int*)((nint)self + 8) - *(int*)self >> 2);
  }

  internal static unsafe std.StringVectorIterator* GetStringVectorBegin(std.StringVector* self, std.StringVectorIterator* result)
  {
    *(int*)result = *(int*)self;
    return result;
  }

  internal static unsafe std.StringVectorIterator* GetStringVectorEnd(std.StringVector* self, std.StringVectorIterator* result)
  {
    *(int*)result = *(int*)((nint)self + 4);
    return result;
  }

  internal static unsafe uint GetStringVectorSize(std.StringVector* self)
  {
    return (uint)(*(int*)((nint)self + 4) - *(int*)self >> 2);
  }

  /// <summary>
  /// Releases every CString from _First up to _Last in 4-byte steps. An empty range does nothing,
  /// and the storage itself is not freed here.
  /// </summary>
  internal static unsafe void DestroyStringRange(std.StringVector* self, CString* _First, CString* _Last)
  {
    CString* current = _First;
    if (_First != _Last)
    {
      do
      {
        ReleaseString(current);
        current = (CString*)((nint)current + 4);
      }
      while (current != _Last);
    }
  }

  /// <summary>
  /// Order matters: first the iterators are invalidated, then each string is released, then the
  /// array block goes to delete. A vector whose begin is 0 skips all three steps but is still
  /// zeroed.
  /// </summary>
  internal static unsafe void DestroyStringVector(std.StringVector* self)
  {
    if (*(int*)self != 0)
    {
      OrphanAllIterators((std._Container_base0*)self);
      CString* current;
      CString* end = *(CString**)((nint)self + 4);
      current = *(CString**)self;
      if (current != end)
      {
        do
        {
          ReleaseString(current);
          current = (CString*)((nint)current + 4);
        }
        while (current != end);
      }
      delete(*(void**)self);
    }
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  internal static unsafe std.StringVectorValue* ResetStringVectorValue(std.StringVectorValue* self, StringAllocator* _Al)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  internal static unsafe void DestroyStringVectorValue(std.StringVectorValue* self)
  {
  }

  internal static unsafe StringAllocator* GetStringAllocatorRef(StringAllocator* self)
  {
    return self;
  }

  [SpecialName]
  internal static unsafe StringAllocator* AssignStringAllocatorRef(StringAllocator* self, StringAllocator* other)
  {
    return self;
  }

  internal static unsafe void FreeStringArray(StringAllocator* self, CString* _Ptr, uint count)
  {
    delete(_Ptr);
  }

  /// <summary>
  /// _Pvector is not recorded; the iterator holds only the element pointer.
  /// </summary>
  internal static unsafe std.GuidVectorIterator* InitGuidVectorIterator(std.GuidVectorIterator* self, _GUID* _Parg, std._Container_base0* _Pvector)
  {
    *(_GUID**)self = _Parg;
    return self;
  }

  internal static unsafe void CopyGuidVectorIterator(std.GuidVectorIterator* self, std.GuidVectorIterator* other)
  {
  }

  /// <summary>
  /// True when the handle's target is not null. GCHandle.FromIntPtr throws on a zero pointer, so
  /// the handle must be allocated before this is called.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HasOneClickWindow(msclr.OneClickWindowAutoRoot* self)
  {
    return GetOneClickWindow((OneClickWindowRoot*)self) != null;
  }

  internal static unsafe OneClickWindowRoot* InitGcHandleWindow(OneClickWindowRoot* self, OneClickWindow window)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(window);
    *(void**)self = handle.ToPointer();
    return self;
  }

  /// <summary>
  /// Frees the handle and then zeroes the first 4 bytes of the slot.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeGcHandleWindow(OneClickWindowRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Free();
    *(int*)self = 0;
  }

  /// <summary>
  /// Reads the handle stored in the slot and casts its Target. An empty target gives null, and the
  /// cast throws InvalidCastException if the target is any other type.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe OneClickWindow GetOneClickWindow(OneClickWindowRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (OneClickWindow)handle.Target;
  }

  internal static unsafe std.GuidVectorConstIterator* GetVectorConstBegin(std.GuidVector* self, std.GuidVectorConstIterator* result)
  {
    *(int*)result = *(int*)self;
    return result;
  }

  internal static unsafe std.GuidVectorConstIterator* GetVectorConstEnd(std.GuidVector* self, std.GuidVectorConstIterator* result)
  {
    *(int*)result = *(int*)((nint)self + 4);
    return result;
  }

  /// <summary>
  /// 268435455 elements at 16 bytes each come to 4294967280 bytes, which still fits in a uint.
  /// </summary>
  internal static unsafe uint GetMaxVectorSize(std.GuidVector* self)
  {
    return 268435455u;
  }

  internal static unsafe _GUID* AllocateGuidArray(GuidAllocator* self, uint _Count)
  {
    return AllocateGuids(_Count, 0);
  }

  internal static unsafe std.StringVectorConstIterator* GetStringVectorConstBegin(std.StringVector* self, std.StringVectorConstIterator* result)
  {
    *(int*)result = *(int*)self;
    return result;
  }

  internal static unsafe std.StringVectorConstIterator* GetStringVectorConstEnd(std.StringVector* self, std.StringVectorConstIterator* result)
  {
    *(int*)result = *(int*)((nint)self + 4);
    return result;
  }

  /// <summary>
  /// 1073741823 elements at 4 bytes each come to 4294967292 bytes, which still fits in a uint.
  /// </summary>
  internal static unsafe uint GetMaxStringVectorSize(std.StringVector* self)
  {
    return 1073741823u;
  }

  internal static unsafe CString* AllocateStringArray(StringAllocator* self, uint _Count)
  {
    return AllocateStrings(_Count, 0);
  }

  internal static unsafe std.StringVectorIterator* InitStringIterator(std.StringVectorIterator* self, CString* _Parg, std._Container_base0* _Pvector)
  {
    *(CString**)self = _Parg;
    return self;
  }

  internal static unsafe uint GetMaxAllocCount(GuidAllocator* self)
  {
    return 268435455u;
  }

  internal static unsafe uint GetMaxStringCount(StringAllocator* self)
  {
    return 1073741823u;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool StringIteratorNotEquals(std.StringVectorIterator* self, std.StringVectorIterator* _Right)
  {
    return !(*(int*)self == *(int*)_Right);
  }

  internal static unsafe std.GuidVectorConstIterator* InitGuidConstIterator(std.GuidVectorConstIterator* self, _GUID* _Parg, std._Container_base0* _Pvector)
  {
    *(_GUID**)self = _Parg;
    return self;
  }

  internal static unsafe std.StringVectorConstIterator* InitStringConstIterator(std.StringVectorConstIterator* self, CString* _Parg, std._Container_base0* _Pvector)
  {
    *(CString**)self = _Parg;
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool StringIteratorEquals(std.StringVectorIterator* self, std.StringVectorIterator* _Right)
  {
    return *(int*)self == *(int*)_Right;
  }

  internal static unsafe void CopyStringVectorIterator(std.StringVectorIterator* self, std.StringVectorIterator* other)
  {
  }

  /// <summary>
  /// Passes the iterator range on to the uninitialized copy, along with the allocator at byte 12 of
  /// the vector.
  /// </summary>
  internal static unsafe _GUID* UninitCopyGuids(std.GuidVector* self, std.GuidVectorIterator _First, std.GuidVectorIterator _Last, _GUID* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyGuidIteratorRange(_First, _Last, _Ptr, (GuidAllocator*)((nint)self + 12), tag);
  }

  internal static unsafe _GUID* CopyGuidRange(std.GuidVector* self, _GUID* _First, _GUID* _Last, _GUID* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyGuidRange(_First, _Last, _Ptr, (GuidAllocator*)((nint)self + 12), tag);
  }

  internal static unsafe CString* UninitCopyStrings(std.StringVector* self, std.StringVectorIterator _First, std.StringVectorIterator _Last, CString* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyStringIteratorRange(_First, _Last, _Ptr, (StringAllocator*)((nint)self + 12), tag);
  }

  /// <summary>
  /// Copy-constructs each CString from _First into _Dest, stepping 4 bytes through both. It returns
  /// the destination just past the last string written; for example, copying 3 strings from 0x100
  /// to 0x200 returns 0x20C.
  /// </summary>
  internal static unsafe CString* CopyHandleRange(CString* _First, CString* _Last, CString* _Dest)
  {
    CString* source;
    CString* destination = _Dest;
    source = _First;
    if (_First != _Last)
    {
      do
      {
        CopyConstructString(destination, source);
        destination = (CString*)((nint)destination + 4);
        source = (CString*)((nint)source + 4);
      }
      while (source != _Last);
    }
    return destination;
  }

  internal static unsafe CString* UninitCopyHandleRange(std.StringVector* self, CString* _First, CString* _Last, CString* _Ptr)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyStringRange(_First, _Last, _Ptr, (StringAllocator*)((nint)self + 12), tag);
  }

  internal static unsafe void DestroyGuidRange(_GUID* _First, _GUID* _Last, GuidAllocator* _Al)
  {
  }

  internal static unsafe void DestroyHandleRange(CString* _First, CString* _Last, StringAllocator* _Al)
  {
    CString* current = _First;
    if (_First != _Last)
    {
      do
      {
        ReleaseString(current);
        current = (CString*)((nint)current + 4);
      }
      while (current != _Last);
    }
  }

  /// <summary>
  /// Same loop as CopyHandleRange.
  /// </summary>
  internal static unsafe CString* CopyStringRange(CString* _First, CString* _Last, CString* _Dest)
  {
    CString* source;
    CString* destination = _Dest;
    source = _First;
    if (_First != _Last)
    {
      do
      {
        CopyConstructString(destination, source);
        destination = (CString*)((nint)destination + 4);
        source = (CString*)((nint)source + 4);
      }
      while (source != _Last);
    }
    return destination;
  }

  /// <summary>
  /// Linear search using IsEqualGUID. Returns the first matching element, or _Last when nothing
  /// matches or the range is empty. For example, if the second of 3 GUIDs matches, the result is
  /// _First + 16.
  /// </summary>
  internal static unsafe _GUID* FindGuid(_GUID* _First, _GUID* _Last, _GUID* _Val)
  {
    if (_First != _Last)
    {
      while (IsEqualGUID(_First, _Val) == 0)
      {
        _First = (_GUID*)((nint)_First + 16);
        if (_First == _Last)
        {
          break;
        }
      }
    }
    return _First;
  }

  internal static unsafe std.GuidVectorIterator* SetGuidIterator(std.GuidVectorIterator* _Iter, _GUID* _Right)
  {
    *(_GUID**)_Iter = _Right;
    return _Iter;
  }

  internal static unsafe _GUID* UninitCopyGuidIter(std.GuidVectorIterator _First, std.GuidVectorIterator _Last, _GUID* _Dest, GuidAllocator* _Al)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyGuidIteratorRange(_First, _Last, _Dest, _Al, tag);
  }

  /// <summary>
  /// The tag type carries no data; it exists only to select an overload.
  /// </summary>
  internal static unsafe std._Nonscalar_ptr_iterator_tag GetGuidIteratorCategory(_GUID* first, _GUID* last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  internal static unsafe _GUID* CopyGuidArray(_GUID* _First, _GUID* _Last, _GUID* _Dest, GuidAllocator* _Al)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyGuidRange(_First, _Last, _Dest, _Al, tag);
  }

  internal static unsafe CString* UninitCopyHandleIter(std.StringVectorIterator _First, std.StringVectorIterator _Last, CString* _Dest, StringAllocator* _Al)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyStringIteratorRange(_First, _Last, _Dest, _Al, tag);
  }

  internal static unsafe std._Nonscalar_ptr_iterator_tag GetStringIteratorCategory(CString* first, CString* last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  internal static unsafe CString* CopyHandleRange(CString* _First, CString* _Last, CString* _Dest, std._Nonscalar_ptr_iterator_tag category)
  {
    if (_First != _Last)
    {
      do
      {
        CopyConstructString(_Dest, _First);
        _Dest = (CString*)((nint)_Dest + 4);
        _First = (CString*)((nint)_First + 4);
      }
      while (_First != _Last);
    }
    return _Dest;
  }

  internal static unsafe CString* CopyHandleArray(CString* _First, CString* _Last, CString* _Dest, StringAllocator* _Al)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyStringRange(_First, _Last, _Dest, _Al, tag);
  }

  internal static unsafe void DestroyGuidRange(_GUID* _First, _GUID* _Last, GuidAllocator* _Al, std._Nonscalar_ptr_iterator_tag category)
  {
  }

  internal static unsafe void DestroyHandleRange(CString* _First, CString* _Last, StringAllocator* _Al, std._Nonscalar_ptr_iterator_tag category)
  {
    if (_First != _Last)
    {
      do
      {
        ReleaseString(_First);
        _First = (CString*)((nint)_First + 4);
      }
      while (_First != _Last);
    }
  }

  internal static unsafe CString* CopyStringRange(CString* _First, CString* _Last, CString* _Dest, std._Nonscalar_ptr_iterator_tag category)
  {
    if (_First != _Last)
    {
      do
      {
        CopyConstructString(_Dest, _First);
        _Dest = (CString*)((nint)_Dest + 4);
        _First = (CString*)((nint)_First + 4);
      }
      while (_First != _Last);
    }
    return _Dest;
  }

  internal static unsafe std.GuidVectorIterator* AssignGuidIterator(std.GuidVectorIterator* self, _GUID* _Right)
  {
    *(_GUID**)self = _Right;
    return self;
  }

  internal static unsafe _GUID* GetGuidIteratorValue(std.GuidVectorIterator* self)
  {
    return *(_GUID**)self;
  }

  internal static unsafe std._Nonscalar_ptr_iterator_tag GetGuidVectorIteratorCategory(std.GuidVectorIterator* iterator, _GUID** pointer)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  internal static unsafe std._Nonscalar_ptr_iterator_tag GetStringVectorIteratorCategory(std.StringVectorIterator* iterator, CString** pointer)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// The GUID destroy helpers are empty, while their CString counterparts call ReleaseString.
  /// </summary>
  internal static unsafe void DestroyGuidAt(GuidAllocator* _Alval, _GUID* _Pdest)
  {
  }

  internal static unsafe void DestroyStringAt(StringAllocator* _Alval, CString* _Pdest)
  {
    ReleaseString(_Pdest);
  }

  /// <summary>
  /// The Forward helpers return their argument unchanged.
  /// </summary>
  internal static unsafe _GUID* ForwardGuid(_GUID* _Arg)
  {
    return _Arg;
  }

  internal static unsafe CString* ForwardString(CString* _Arg)
  {
    return _Arg;
  }

  internal static unsafe void DestroyGuid(GuidAllocator* self, _GUID* _Ptr)
  {
  }

  internal static unsafe void DestroyStringItem(StringAllocator* self, CString* _Ptr)
  {
    ReleaseString(_Ptr);
  }

  internal static unsafe CString* GetStringIteratorValue(std.StringVectorIterator* self)
  {
    return *(CString**)self;
  }

  internal static unsafe std.StringVectorIterator* AdvanceStringIterator(std.StringVectorIterator* self)
  {
    *(int*)self = *(int*)self + 4;
    return self;
  }

  /// <summary>
  /// When _Pdest is not null, AssignString2 assigns into the existing CString slot. On failure the
  /// finally calls the two-argument delete, which does nothing, so no memory is freed.
  /// </summary>
  internal static unsafe void ConstructStringGuarded(StringAllocator* _Alval, CString* _Pdest, CString* _Src)
  {
    CString* target;
    void* place = _Pdest;
    target = _Pdest;
    bool constructed = false;
    try
    {
      if (_Pdest != null)
      {
        AssignString2(_Pdest, _Src);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(target, place);
      }
    }
  }

  /// <summary>
  /// Same as ConstructStringGuarded, except the placement address is taken straight from _Pdest.
  /// </summary>
  internal static unsafe void ConstructStringSafe(StringAllocator* _Alval, CString* _Pdest, CString* _Src)
  {
    CString* target = _Pdest;
    bool constructed = false;
    try
    {
      if (_Pdest != null)
      {
        AssignString2(_Pdest, _Src);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(target, _Pdest);
      }
    }
  }

  internal static unsafe void DestroyGuidItem(_GUID* _Ptr)
  {
  }

  internal static unsafe void DestroyHandleItem(CString* _Ptr)
  {
    ReleaseString(_Ptr);
  }

  /// <summary>
  /// Bit 0 of flags decides whether the memory is freed after the string is released. For example,
  /// flags 1 releases the string and deletes the object, while flags 0 only releases the string.
  /// </summary>
  internal static unsafe void* ScalarDeleteString(CString* self, uint flags)
  {
    ReleaseString(self);
    if ((flags & 1u) != 0u)
    {
      delete(self);
    }
    return self;
  }

  internal static unsafe void ConstructStringAt(StringAllocator* self, CString* _Ptr, CString* _Val)
  {
    CString* target;
    void* place = _Ptr;
    target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr != null)
      {
        AssignString2(_Ptr, _Val);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(target, place);
      }
    }
  }

  internal static unsafe _GUID* ForwardGuidArg(_GUID* _Arg)
  {
    return _Arg;
  }

  internal static unsafe _GUID* ForwardGuidValue(_GUID* _Arg)
  {
    return _Arg;
  }

  internal static unsafe CString* ForwardStringArg(CString* _Arg)
  {
    return _Arg;
  }

  internal static unsafe CString* ForwardStringValue(CString* _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// Same guarded pattern as ConstructStringGuarded: assign when the target is not null, and on
  /// failure call the empty placement delete.
  /// </summary>
  internal static unsafe void ConstructStringInPlace(StringAllocator* self, CString* _Ptr, CString* _Val)
  {
    CString* target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr != null)
      {
        AssignString2(_Ptr, _Val);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(target, _Ptr);
      }
    }
  }

  internal static unsafe void ConstructStringValue(CString* _Ptr, CString* _Val)
  {
    CString* target;
    void* place = _Ptr;
    target = _Ptr;
    bool constructed = false;
    try
    {
      if (_Ptr != null)
      {
        AssignString2(_Ptr, _Val);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(target, place);
      }
    }
  }

  /// <summary>
  /// Placement form of delete. It is empty, so the guarded constructors can call it without freeing
  /// storage that the caller owns.
  /// </summary>
  internal static unsafe void delete(void* pointer, void* place)
  {
  }

  /// <summary>
  /// Placement form of new: returns the given address unchanged and does not use size.
  /// </summary>
  internal static unsafe void* PlacementAllocate(uint size, void* _Where)
  {
    return _Where;
  }

  /// <summary>
  /// Compares all 16 bytes and returns 1 only if every byte matches. The first difference returns
  /// 0.
  /// </summary>
  internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
  {
    byte* left = (byte*)rguid1;
    byte* right = (byte*)rguid2;
    for (uint index = 0u; index < 16u; index++)
    {
      if (left[index] != right[index])
      {
        return 0;
      }
    }
    return 1;
  }

  internal static unsafe int CompareGuids(_GUID* guidOne, _GUID* guidOther)
  {
    return IsEqualGUID(guidOne, guidOther);
  }

  internal static unsafe CaptureInterop.CDialogInterop* AssignDialogInterop(CaptureInterop.CDialogInterop* self, CaptureInterop.CDialogInterop* other)
  {
    return self;
  }

  /// <summary>
  /// A null inner pointer gives a null string, not an empty one. Otherwise the characters up to the
  /// first zero become a managed string.
  /// </summary>
  internal static unsafe string StringFromCharPointerPointer(char** _from_object)
  {
    char* text = *_from_object;
    if (text == null)
    {
      return null;
    }
    return new string(text);
  }

  /// <summary>
  /// Stores the block from AllocateRaw in the buffer's first field. FreeCharBuffer frees whatever
  /// that field holds.
  /// </summary>
  internal static unsafe msclr.interop.details.CharBuffer* AllocateCharBuffer(msclr.interop.details.CharBuffer* self, uint _size)
  {
    *(void**)self = AllocateRaw(_size);
    return self;
  }

  internal static unsafe void FreeCharBuffer(msclr.interop.details.CharBuffer* self)
  {
    FreeBuffer(*(void**)self);
  }

  internal static unsafe sbyte* GetCharBufferPointer(msclr.interop.details.CharBuffer* self)
  {
    return *(sbyte**)self;
  }

  /// <summary>
  /// Hands the block to the caller and zeroes the slot; FreeCharBuffer frees only what the slot
  /// still holds.
  /// </summary>
  internal static unsafe sbyte* ReleaseCharBufferPointer(msclr.interop.details.CharBuffer* self)
  {
    sbyte* pointer = *(sbyte**)self;
    *(int*)self = 0;
    return pointer;
  }

  internal static unsafe string StringFromNarrow(char* _from_object)
  {
    string result;
    if (_from_object == null)
    {
      result = null;
    }
    else
    {
      result = new string(_from_object);
    }
    return result;
  }

  /// <summary>
  /// Rejects counts above int.MaxValue, because the string constructor takes an int length. A count
  /// of 0 gives an empty string.
  /// </summary>
  internal static unsafe string StringFromCharCount(char* _src, uint _count)
  {
    if (_count > 2147483647u)
    {
      throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
    }
    return new string(_src, 0, (int)_count);
  }

  /// <summary>
  /// Builds the string from the CString's length and buffer, so embedded zero characters are kept.
  /// The length is read as a uint, so a negative int length also fails the int.MaxValue check.
  /// </summary>
  internal static unsafe string StringFromAtlString(CString* _from_obj)
  {
    uint length = (uint)GetStringLength((ATL.CSimpleStringT*)_from_obj);
    char* chars = GetStringPointer((ATL.CSimpleStringT*)_from_obj);
    if (length > 2147483647u)
    {
      throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
    }
    return new string(chars, 0, (int)length);
  }

  /// <summary>
  /// Negative HRESULTs are failures. Zero and all positive values pass through without a call.
  /// </summary>
  internal static void ThrowIfFailed(int hr)
  {
    if (hr < 0)
    {
      _com_issue_error(hr);
    }
  }

  /// <summary>
  /// A _bstr_t holds one pointer to a shared data block. Assignment copies that pointer and
  /// increments the count at byte 8 of the block, so both objects share it. A null pointer is
  /// copied with no increment.
  /// </summary>
  [SpecialName]
  internal static unsafe _bstr_t* AssignBstr(_bstr_t* self, _bstr_t* source)
  {
    int data = *(int*)source;
    *(int*)self = data;
    if (data != 0)
    {
      InterlockedIncrement((int*)(data + 8));
    }
    return self;
  }

  internal static unsafe void AddRefBstr(_bstr_t* self)
  {
    uint data = (uint)(*(int*)self);
    if (data != 0u)
    {
      InterlockedIncrement((int*)(data + 8u));
    }
  }

  /// <summary>
  /// Returns the count read back after the increment, not InterlockedIncrement's own return value.
  /// </summary>
  internal static unsafe uint IncrementBstrRefCount(_bstr_t.Data_t* self)
  {
    int* count = (int*)((nint)self + 8);
    InterlockedIncrement(count);
    return (uint)(*count);
  }

  /// <summary>
  /// VariantInit clears self first, so VariantCopy does not try to free stale contents. A failure
  /// is raised through _com_issue_error.
  /// </summary>
  [SpecialName]
  internal static unsafe _variant_t* AssignVariant(_variant_t* self, _variant_t* varSrc)
  {
    VariantInit((tagVARIANT*)self);
    int hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
    if (hr < 0)
    {
      _com_issue_error(hr);
    }
    return self;
  }

  /// <summary>
  /// Reads a native GUID field by field: a uint at 0, two ushorts at 4 and 6, and single bytes from
  /// 8 to 15, in the order the Guid constructor takes them.
  /// </summary>
  internal static unsafe Guid ToSystemGuid(_GUID* from)
  {
    return new Guid(*(uint*)from, *(ushort*)((nint)from + 4), *(ushort*)((nint)from + 6), *(byte*)((nint)from + 8), *(byte*)((nint)from + 9), *(byte*)((nint)from + 10), *(byte*)((nint)from + 11), *(byte*)((nint)from + 12), *(byte*)((nint)from + 13), *(byte*)((nint)from + 14), *(byte*)((nint)from + 15));
  }

  /// <summary>
  /// The address of element _Pos is begin + _Pos * 16; for example, begin 0x1000 and position 2
  /// give 0x1020. _Pos must be below the element count, and nothing checks it here.
  /// </summary>
  internal static unsafe _GUID* GetGuidAt(std.GuidVector* self, uint _Pos)
  {
    return (_GUID*)((int)(_Pos * 16u) + *(int*)self);
  }

  internal static unsafe CString* GetStringAt(std.StringVector* self, uint _Pos)
  {
    return (CString*)((int)(_Pos * 4u) + *(int*)self);
  }

  /// <summary>
  /// Runs DestroyTutorial, then frees the memory only when bit 0 of flags is set.
  /// </summary>
  internal static unsafe void* DeleteTutorial(CUnmanagedTutorial* self, uint flags)
  {
    DestroyTutorial(self);
    if ((flags & 1u) != 0u)
    {
      delete(self);
    }
    return self;
  }

  /// <summary>
  /// Shows the page modally through the handle at byte 4 of self. It returns true only when
  /// DialogResult has a value and that value is true, so closing with false or with no result
  /// returns false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ShowTutorialDialog(ManagedTutorial* self)
  {
    bool expected = true;
    InstructionPageRoot* page = (InstructionPageRoot*)((nint)self + 4);
    ((Window)GetInstructionPageTarget(page)).ShowDialog();
    bool confirmed = false;
    bool? result = ((Window)GetInstructionPageTarget(page)).DialogResult;
    if (result.HasValue)
    {
      bool? current = ((Window)GetInstructionPageTarget(page)).DialogResult;
      if (current.Value == expected)
      {
        confirmed = true;
      }
    }
    return confirmed;
  }

  /// <summary>
  /// Allocates a normal handle for the page and stores its pointer value. FreeInstructionPage frees
  /// it.
  /// </summary>
  internal static unsafe msclr.InstructionPageAutoRoot* InitInstructionPageHandle(msclr.InstructionPageAutoRoot* self, InstructionPage _ptr)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
    *(void**)self = handle.ToPointer();
    return self;
  }

  internal static unsafe msclr.InstructionPageAutoRoot* AssignInstructionPage(msclr.InstructionPageAutoRoot* self, InstructionPage _right)
  {
    ReplaceInstructionPage(self, _right);
    return self;
  }

  internal static unsafe InstructionPage GetInstructionPage(msclr.InstructionPageAutoRoot* self)
  {
    return GetInstructionPageTarget((InstructionPageRoot*)self);
  }

  /// <summary>
  /// Both the assignment and the move forms go through ReplaceInstructionPage.
  /// </summary>
  internal static unsafe msclr.InstructionPageAutoRoot* MoveAssignInstructionPage(msclr.InstructionPageAutoRoot* self, InstructionPage _right)
  {
    ReplaceInstructionPage(self, _right);
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HasInstructionPage(msclr.InstructionPageAutoRoot* self)
  {
    return GetInstructionPageTarget((InstructionPageRoot*)self) != null;
  }

  internal static unsafe InstructionPageRoot* InitInstructionPage(InstructionPageRoot* self, InstructionPage page)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(page);
    *(void**)self = handle.ToPointer();
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeInstructionPage(InstructionPageRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Free();
    *(int*)self = 0;
  }

  /// <summary>
  /// Casts the handle's target, giving null when the handle has no target.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe InstructionPage GetInstructionPageTarget(InstructionPageRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (InstructionPage)handle.Target;
  }

  /// <summary>
  /// Does nothing when the new page is the same object. Otherwise the old page is disposed if it is
  /// IDisposable, and the existing handle's Target is pointed at the new page, so the handle itself
  /// is reused. Passing null disposes the old page and leaves the target empty.
  /// </summary>
  internal static unsafe void ReplaceInstructionPage(msclr.InstructionPageAutoRoot* self, InstructionPage _new_ptr)
  {
    if ((object)GetInstructionPageTarget((InstructionPageRoot*)self) != (object)_new_ptr)
    {
      if ((object)GetInstructionPageTarget((InstructionPageRoot*)self) != null)
      {
        IDisposable disposable = GetInstructionPageTarget((InstructionPageRoot*)self) as IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
      SetInstructionPageTarget((InstructionPageRoot*)self, _new_ptr);
    }
  }

  /// <summary>
  /// Retargets a handle that already exists, so the slot must hold an allocated handle.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe InstructionPageRoot* SetInstructionPageTarget(InstructionPageRoot* self, InstructionPage page)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Target = page;
    return self;
  }

  internal static unsafe std.tr1.EmptyTuple* ConstructTupleNil(std.tr1.EmptyTuple* self, std.tr1._Nil nil1, std.tr1._Nil nil2, std.tr1._Nil nil3, std.tr1._Nil nil4, std.tr1._Nil nil5, std.tr1._Nil nil6, std.tr1._Nil nil7, std.tr1._Nil nil8, std.tr1._Nil nil9, std.tr1._Nil nil10)
  {
    return self;
  }

  internal static unsafe std.tr1.EmptyTuple* CopyTupleNil(std.tr1.EmptyTuple* self, std.tr1.EmptyTuple* other)
  {
    return self;
  }

  internal static unsafe SnagitCommonInterop.IMessageCenter* AssignMessageCenter(SnagitCommonInterop.IMessageCenter* self, SnagitCommonInterop.IMessageCenter* other)
  {
    return self;
  }

  /// <summary>
  /// The window handle is read at byte 12 of the COneClick object, and so are the other COneClick
  /// helpers apart from RemoveProfileGroup.
  /// </summary>
  internal static unsafe void HideOneClickWindow(COneClick* self)
  {
    GetOneClickWindow((OneClickWindowRoot*)((nint)self + 12)).HideWindow();
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsOneClickVisible(COneClick* self)
  {
    return ((UIElement)GetOneClickWindow((OneClickWindowRoot*)((nint)self + 12))).IsVisible;
  }

  internal static unsafe void OneClickNoOp1(COneClick* self)
  {
  }

  internal static unsafe void OneClickNoOp2(COneClick* self)
  {
  }

  internal static unsafe void OneClickNoOp3(COneClick* self)
  {
  }

  internal static unsafe void OneClickNoOp4(COneClick* self)
  {
  }

  internal static unsafe void DisableOneClickUi(COneClick* self)
  {
    GetOneClickWindow((OneClickWindowRoot*)((nint)self + 12)).ViewModel.UiEnabled = false;
  }

  internal static unsafe void EnableOneClickUi(COneClick* self)
  {
    GetOneClickWindow((OneClickWindowRoot*)((nint)self + 12)).ViewModel.UiEnabled = true;
  }

  /// <summary>
  /// Matches the CString's text against each GroupId and removes the first match. If that group was
  /// selected, the selection moves to min(index, count - 1) of the shortened list. For example,
  /// removing selected index 2 of 3 selects index 1, and removing index 0 of 3 selects the former
  /// index 1. Removing the only group leaves the selection unchanged. The result is true whether or
  /// not anything matched.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool RemoveProfileGroup(COneClick* self, CString* strGroupID)
  {
    ObservableCollection<ProfileGroupViewModel> groups = GetOneClickWindow((OneClickWindowRoot*)((nint)self + 4)).ViewModel.ProfileGroups;
    uint length = (uint)GetStringLength((ATL.CSimpleStringT*)strGroupID);
    char* chars = GetStringPointer((ATL.CSimpleStringT*)strGroupID);
    if (length > 2147483647u)
    {
      throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
    }
    string groupId = new string(chars, 0, (int)length);
    for (int index = 0; index < groups.Count; index++)
    {
      ProfileGroupViewModel group = groups[index];
      if (group.GroupId == groupId)
      {
        OneClickWindow window = GetOneClickWindow((OneClickWindowRoot*)((nint)self + 4));
        bool wasSelected = (object)group == (object)window.ViewModel.SelectedProfileGroup;
        groups.Remove(group);
        if (wasSelected)
        {
          int next;
          if (index < groups.Count - 1)
          {
            next = index;
          }
          else
          {
            next = groups.Count - 1;
          }
          if (next >= 0)
          {
            GetOneClickWindow((OneClickWindowRoot*)((nint)self + 4)).ViewModel.SelectedProfileGroup = groups[next];
          }
        }
        break;
      }
    }
    return true;
  }

  internal static unsafe void SetAutoCollapse(COneClick* self, [MarshalAs(UnmanagedType.U1)] bool bAutoCollapse)
  {
    GetOneClickWindow((OneClickWindowRoot*)((nint)self + 12)).EnableAutoCollapse = bAutoCollapse;
  }

  internal static unsafe msclr.OneClickWindowAutoRoot* AssignOneClickWindow(msclr.OneClickWindowAutoRoot* self, OneClickWindow _right)
  {
    ReplaceOneClickWindow(self, _right);
    return self;
  }

  internal static unsafe OneClickWindow GetOneClickWindowHandle(msclr.OneClickWindowAutoRoot* self)
  {
    return GetOneClickWindow((OneClickWindowRoot*)self);
  }

  /// <summary>
  /// Same replace rule as ReplaceInstructionPage, applied to the one-click window handle.
  /// </summary>
  internal static unsafe void ReplaceOneClickWindow(msclr.OneClickWindowAutoRoot* self, OneClickWindow _new_ptr)
  {
    if ((object)GetOneClickWindow((OneClickWindowRoot*)self) != (object)_new_ptr)
    {
      if ((object)GetOneClickWindow((OneClickWindowRoot*)self) != null)
      {
        IDisposable disposable = GetOneClickWindow((OneClickWindowRoot*)self) as IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
      SetGcHandleWindow((OneClickWindowRoot*)self, _new_ptr);
    }
  }

  internal static unsafe std.GuidIconStringTupleVector* ResetTupleVector(std.GuidIconStringTupleVector* self)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  /// <summary>
  /// Invalidates the iterators, releases the string in each 28-byte element and frees the block.
  /// All three pointers are zeroed even when the vector was already empty.
  /// </summary>
  internal static unsafe void DestroyTupleVector(std.GuidIconStringTupleVector* self)
  {
    if (*(int*)self != 0)
    {
      OrphanAllIterators((std._Container_base0*)self);
      DestroyTr1Range(*(std.tr1.GuidIconStringTuple**)self, *(std.tr1.GuidIconStringTuple**)((nint)self + 4), (GuidIconStringTupleAllocator*)((nint)self + 12), default(std._Nonscalar_ptr_iterator_tag));
      delete(*(void**)self);
    }
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  /// <summary>
  /// The element count is the byte span divided by 28, the size of one GUID, icon and string tuple.
  /// For example, begin 0x2000 and end 0x2054 give 3.
  /// </summary>
  internal static unsafe uint GetTupleVectorSize(std.GuidIconStringTupleVector* self)
  {
    return (uint)((*(int*)((nint)self + 4) - *(int*)self) / 28);
  }

  /// <summary>
  /// The address of element _Pos is begin + _Pos * 28, with no bounds check.
  /// </summary>
  internal static unsafe std.tr1.GuidIconStringTuple* GetTupleAt(std.GuidIconStringTupleVector* self, uint _Pos)
  {
    return (std.tr1.GuidIconStringTuple*)((int)(_Pos * 28u) + *(int*)self);
  }

  internal static unsafe msclr.OneClickWindowAutoRoot* MoveOneClickWindow(msclr.OneClickWindowAutoRoot* self, OneClickWindow _right)
  {
    ReplaceOneClickWindow(self, _right);
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe OneClickWindowRoot* SetGcHandleWindow(OneClickWindowRoot* self, OneClickWindow window)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Target = window;
    return self;
  }

  internal static unsafe void DestroyTupleVectorItems(std.GuidIconStringTupleVector* self)
  {
    if (*(int*)self != 0)
    {
      OrphanAllIterators((std._Container_base0*)self);
      DestroyTr1Range(*(std.tr1.GuidIconStringTuple**)self, *(std.tr1.GuidIconStringTuple**)((nint)self + 4), (GuidIconStringTupleAllocator*)((nint)self + 12), default(std._Nonscalar_ptr_iterator_tag));
      delete(*(void**)self);
    }
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  internal static unsafe std.GuidIconStringTupleVectorValue* ResetTupleVectorValue(std.GuidIconStringTupleVectorValue* self, GuidIconStringTupleAllocator* _Al)
  {
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  internal static unsafe void DestroyTupleVectorValue(std.GuidIconStringTupleVectorValue* self)
  {
  }

  internal static unsafe GuidIconStringTupleAllocator* GetTupleAllocator(GuidIconStringTupleAllocator* self)
  {
    return self;
  }

  [SpecialName]
  internal static unsafe GuidIconStringTupleAllocator* AssignTupleAllocator(GuidIconStringTupleAllocator* self, GuidIconStringTupleAllocator* other)
  {
    return self;
  }

  /// <summary>
  /// Releases the element strings without freeing the block. The allocator sits at byte 12 of the
  /// vector.
  /// </summary>
  internal static unsafe void DestroyTupleVectorRange(std.GuidIconStringTupleVector* self, std.tr1.GuidIconStringTuple* _First, std.tr1.GuidIconStringTuple* _Last)
  {
    DestroyTr1Range(_First, _Last, (GuidIconStringTupleAllocator*)((nint)self + 12), default(std._Nonscalar_ptr_iterator_tag));
  }

  internal static unsafe void FreeTr1Array(GuidIconStringTupleAllocator* self, std.tr1.GuidIconStringTuple* _Ptr, uint count)
  {
    delete(_Ptr);
  }

  /// <summary>
  /// A tie stores three pointers, to the GUID, the icon handle and the string, at offsets 0, 4 and
  /// 8. It refers to the caller's values instead of copying them.
  /// </summary>
  internal static unsafe std.tr1.GuidIconStringTie* InitTr1Tuple(std.tr1.GuidIconStringTie* self, _GUID* _Ax0, HICON__** _Ax1, CString* _Ax2)
  {
    *(_GUID**)self = _Ax0;
    *(HICON__***)((nint)self + 4) = _Ax1;
    *(CString**)((nint)self + 4 + 4) = _Ax2;
    return self;
  }

  internal static unsafe void DestroyTr1Range(std.tr1.GuidIconStringTuple* _First, std.tr1.GuidIconStringTuple* _Last, GuidIconStringTupleAllocator* _Al)
  {
    DestroyTr1Range(_First, _Last, _Al, default(std._Nonscalar_ptr_iterator_tag));
  }

  internal static unsafe std.tr1.GuidIconStringTie* InitTr1TupleFwd(std.tr1.GuidIconStringTie* self, _GUID* _Fx0, HICON__** _Fx1, CString* _Fx2)
  {
    *(_GUID**)self = _Fx0;
    *(HICON__***)((nint)self + 4) = _Fx1;
    *(CString**)((nint)self + 4 + 4) = _Fx2;
    return self;
  }

  internal static unsafe std._Nonscalar_ptr_iterator_tag GetTr1IteratorCategory(std.tr1.GuidIconStringTuple* first, std.tr1.GuidIconStringTuple* last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// Each 28-byte element has its string at byte 20, which is the inner tuple at 16 plus 4, and
  /// that string is the only field released. For example, a range of 2 elements at 0x3000 releases
  /// the strings at 0x3014 and 0x3030.
  /// </summary>
  internal static unsafe void DestroyTr1Range(std.tr1.GuidIconStringTuple* _First, std.tr1.GuidIconStringTuple* _Last, GuidIconStringTupleAllocator* _Al, std._Nonscalar_ptr_iterator_tag category)
  {
    if (_First != _Last)
    {
      do
      {
        std.tr1.StringTuple* leaf;
        std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)_First + 16);
        leaf = (std.tr1.StringTuple*)((nint)inner + 4);
        ReleaseString((CString*)leaf);
        _First = (std.tr1.GuidIconStringTuple*)((nint)_First + 28);
      }
      while (_First != _Last);
    }
  }

  internal static unsafe HICON__** ForwardIconHandle(HICON__** _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// Only the first three pointers are stored; the seven _Nil arguments are not used.
  /// </summary>
  internal static unsafe std.tr1.jf* InitTr1Bundle(std.tr1.jf* self, _GUID* _Fx0, HICON__** _Fx1, CString* _Fx2, std.tr1._Nil* _Fx3, std.tr1._Nil* _Fx4, std.tr1._Nil* _Fx5, std.tr1._Nil* _Fx6, std.tr1._Nil* _Fx7, std.tr1._Nil* _Fx8, std.tr1._Nil* _Fx9)
  {
    *(_GUID**)self = _Fx0;
    *(HICON__***)((nint)self + 4) = _Fx1;
    *(CString**)((nint)self + 4 + 4) = _Fx2;
    return self;
  }

  internal static unsafe void DestroyTr1Element(GuidIconStringTupleAllocator* _Alval, std.tr1.GuidIconStringTuple* _Pdest)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)_Pdest + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
  }

  internal static unsafe void ReleaseTr1Element(GuidIconStringTupleAllocator* self, std.tr1.GuidIconStringTuple* _Ptr)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)_Ptr + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
  }

  internal static unsafe std.tr1._Nil* ForwardNil(std.tr1._Nil* _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// Copies the icon handle as a 4-byte value; the icon itself is not duplicated.
  /// </summary>
  internal static unsafe void CopyIconHandle(HICON__** _Tx, HICON__** _Sx)
  {
    *(int*)_Tx = *(int*)_Sx;
  }

  /// <summary>
  /// Copy-constructs into the CString that the tie points to, not into the tie itself.
  /// </summary>
  internal static unsafe std.tr1.StringTie* ConstructTr1Pair(std.tr1.StringTie* self, std.tr1.StringTuple* _Right)
  {
    CopyConstructString(*(CString**)self, (CString*)_Right);
    return self;
  }

  internal static unsafe void DestroyTr1Item(std.tr1.GuidIconStringTuple* _Ptr)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)_Ptr + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
  }

  /// <summary>
  /// Releases the element's string, then frees the element if bit 0 of flags is set.
  /// </summary>
  internal static unsafe void* ScalarDeleteTr1Item(std.tr1.GuidIconStringTuple* self, uint flags)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)self + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
    if ((flags & 1u) != 0u)
    {
      delete(self);
    }
    return self;
  }

  internal static unsafe void ReleaseTr1Item(std.tr1.GuidIconStringTuple* self)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)self + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
  }

  internal static unsafe void ReleaseTr1Group(std.tr1.jg* self)
  {
    std.tr1.StringTuple* leaf;
    std.tr1.IconStringTuple* inner = (std.tr1.IconStringTuple*)((nint)self + 16);
    leaf = (std.tr1.StringTuple*)((nint)inner + 4);
    ReleaseString((CString*)leaf);
  }

  internal static unsafe void ReleaseTr1Inner(std.tr1.IconStringTuple* self)
  {
    std.tr1.StringTuple* leaf = (std.tr1.StringTuple*)((nint)self + 4);
    ReleaseString((CString*)leaf);
  }

  internal static unsafe void ReleaseTr1Leaf(std.tr1.StringTuple* self)
  {
    ReleaseString((CString*)self);
  }

  /// <summary>
  /// Only the string pointer is kept; the _Nil arguments are not used.
  /// </summary>
  internal static unsafe std.tr1.StringTie* InitTr1PairBundle(std.tr1.StringTie* self, CString* _Fx0, std.tr1._Nil* _Fx1, std.tr1._Nil* _Fx2, std.tr1._Nil* _Fx3, std.tr1._Nil* _Fx4, std.tr1._Nil* _Fx5, std.tr1._Nil* _Fx6, std.tr1._Nil* _Fx7, std.tr1._Nil* _Fx8, std.tr1._Nil* _Fx9)
  {
    *(CString**)self = _Fx0;
    return self;
  }

  internal static unsafe HICON__** ForwardIconHandleRef(HICON__** _Arg)
  {
    return _Arg;
  }

  internal static unsafe void AssignString(CString* _Tx, CString* _Sx)
  {
    CopyConstructString(_Tx, _Sx);
  }

  /// <summary>
  /// CompareString returns 0 for equal text, so only 0 maps to true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool StringEqualsChars(CString* str1, char* psz2)
  {
    return CompareString(str1, psz2) == 0;
  }

  /// <summary>
  /// These ManagedRecorderUI wrappers read the RecordingUI handle at offset 0 of self and call the
  /// matching member on its target.
  /// </summary>
  internal static unsafe void PrepareNewCapture(ManagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bVideoOnlyMode, [MarshalAs(UnmanagedType.U1)] bool bDisableVisualEffects)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).PrepareNewCapture(bVideoOnlyMode, bDisableVisualEffects);
  }

  internal static unsafe void SetAudioVolume(ManagedRecorderUI* self, int nNormalizedSampleVolume)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).SetAudioVolume(nNormalizedSampleVolume);
  }

  /// <summary>
  /// The uint duration is cast to int, so values above int.MaxValue become negative.
  /// </summary>
  internal static unsafe void SetVideoDuration(ManagedRecorderUI* self, uint dwDuration)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).VideoDuration = (int)dwDuration;
  }

  internal static unsafe void NotifyRecorderInitialized(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderInitialized();
  }

  internal static unsafe void NotifyRecorderStopped(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderStopped();
  }

  internal static unsafe void NotifyRecorderPaused(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderPaused();
  }

  internal static unsafe void NotifyRecorderCapture(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderCapture();
  }

  internal static unsafe void NotifyCountdownBegin(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderCountdownBegin();
  }

  internal static unsafe void NotifyRecorderReset(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).RecorderReset();
  }

  internal static unsafe int GetSelectedAudioDeviceId(ManagedRecorderUI* self)
  {
    return GetRecordingUITarget((RecordingUIRoot*)self).SelectedAudioDeviceId;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ConfirmCancelRecording(ManagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bShowRestartButton)
  {
    return GetRecordingUITarget((RecordingUIRoot*)self).ConfirmCancelRecording(bShowRestartButton);
  }

  internal static unsafe void ShowFinalizeMessage(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).ShowFinalizeMessage();
  }

  /// <summary>
  /// Always returns true after setting Muted. SetMuteSystemAudio does the same for MuteSystemAudio.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool SetMuted(ManagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bMute)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).Muted = bMute;
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool SetMuteSystemAudio(ManagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bMute)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).MuteSystemAudio = bMute;
    return true;
  }

  internal static unsafe void DisableCancelRestartButtons(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).DisableButtonsCancelRestartDialog();
  }

  internal static unsafe void UpdateDesktopImage(ManagedRecorderUI* self)
  {
    GetRecordingUITarget((RecordingUIRoot*)self).UpdateDesktopImage();
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsVideoMode(ManagedRecorderUI* self)
  {
    return GetRecordingUITarget((RecordingUIRoot*)self).IsVideoMode;
  }

  internal static unsafe msclr.RecordingUIAutoRoot* InitGcHandleRecorder(msclr.RecordingUIAutoRoot* self, RecordingUI _ptr)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(_ptr);
    *(void**)self = handle.ToPointer();
    return self;
  }

  internal static unsafe msclr.RecordingUIAutoRoot* AssignRecordingUI(msclr.RecordingUIAutoRoot* self, RecordingUI _right)
  {
    SetRecordingUI(self, _right);
    return self;
  }

  internal static unsafe RecordingUI GetRecordingUI(msclr.RecordingUIAutoRoot* self)
  {
    return GetRecordingUITarget((RecordingUIRoot*)self);
  }

  /// <summary>
  /// Builds the delegate proxy around pNativeTarget on the first request and reuses it after that.
  /// The proxy's handle sits at byte 4 of the factory.
  /// </summary>
  internal static unsafe ManagedRecorderUI.delegate_proxy_type GetOrCreateDelegateProxy(msclr.delegate_map.@internal.DelegateProxyFactory* self, ManagedRecorderUI* pNativeTarget)
  {
    msclr.delegate_map.@internal.DelegateProxyFactory* proxySlot = (msclr.delegate_map.@internal.DelegateProxyFactory*)((nint)self + 4);
    if (GetProxyTarget((DelegateProxyRoot*)proxySlot) == null)
    {
      SetProxyTarget((DelegateProxyRoot*)proxySlot, new ManagedRecorderUI.delegate_proxy_type(pNativeTarget));
    }
    return GetProxyTarget((DelegateProxyRoot*)proxySlot);
  }

  internal static unsafe msclr.RecordingUIAutoRoot* ReplaceRecordingUI(msclr.RecordingUIAutoRoot* self, RecordingUI _right)
  {
    SetRecordingUI(self, _right);
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool HasRecordingUI(msclr.RecordingUIAutoRoot* self)
  {
    return GetRecordingUITarget((RecordingUIRoot*)self) != null;
  }

  internal static unsafe RecordingUIRoot* InitRecordingHandle(RecordingUIRoot* self, RecordingUI recorder)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(recorder);
    *(void**)self = handle.ToPointer();
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeRecordingHandle(RecordingUIRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Free();
    *(int*)self = 0;
  }

  [SecuritySafeCritical]
  internal static unsafe RecordingUI GetRecordingUITarget(RecordingUIRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (RecordingUI)handle.Target;
  }

  /// <summary>
  /// Allocates a handle with no target. GetOrCreateDelegateProxy sees that null target and fills it
  /// later through SetProxyTarget.
  /// </summary>
  [SecuritySafeCritical]
  [DebuggerStepThrough]
  internal static unsafe DelegateProxyRoot* InitProxyHandle(DelegateProxyRoot* self)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(null);
    *(void**)self = handle.ToPointer();
    return self;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void FreeProxyHandle(DelegateProxyRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Free();
    *(int*)self = 0;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe DelegateProxyRoot* SetProxyTarget(DelegateProxyRoot* self, ManagedRecorderUI.delegate_proxy_type proxy)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Target = proxy;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe ManagedRecorderUI.delegate_proxy_type GetProxyTarget(DelegateProxyRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (ManagedRecorderUI.delegate_proxy_type)handle.Target;
  }

  /// <summary>
  /// Same body as GetProxyTarget.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe ManagedRecorderUI.delegate_proxy_type GetProxyTargetAlt(DelegateProxyRoot* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (ManagedRecorderUI.delegate_proxy_type)handle.Target;
  }

  /// <summary>
  /// Same replace rule as the other handle owners: nothing changes for the same object; otherwise
  /// the old target is disposed when it is IDisposable and the handle is retargeted.
  /// </summary>
  internal static unsafe void SetRecordingUI(msclr.RecordingUIAutoRoot* self, RecordingUI _new_ptr)
  {
    if ((object)GetRecordingUITarget((RecordingUIRoot*)self) != (object)_new_ptr)
    {
      if ((object)GetRecordingUITarget((RecordingUIRoot*)self) != null)
      {
        IDisposable disposable = GetRecordingUITarget((RecordingUIRoot*)self) as IDisposable;
        if (disposable != null)
        {
          disposable.Dispose();
        }
      }
      SetRecordingHandle((RecordingUIRoot*)self, _new_ptr);
    }
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe RecordingUIRoot* SetRecordingHandle(RecordingUIRoot* self, RecordingUI recorder)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Target = recorder;
    return self;
  }

  internal static unsafe ATL.IAtlStringMgr* GetStringManager()
  {
    return AfxGetStringManager();
  }

  /// <summary>
  /// The code that this method sends to AfxThrowMemoryException is checked first. Every other code
  /// goes straight to AfxThrowOleException.
  /// </summary>
  internal static void ThrowOleError(int hr)
  {
    if (hr == -2147024882)
    {
      AfxThrowMemoryException();
    }
    AfxThrowOleException(hr);
  }

  /// <summary>
  /// Deletes the critical section at the start of the object and always returns 0.
  /// </summary>
  internal static unsafe int DeleteComCriticalSection(ATL.CComCriticalSection* self)
  {
    DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
    return 0;
  }

  /// <summary>
  /// Copies the BSTR by its byte length. A null source gives a null copy and no error. A non-null
  /// source that yields a null copy raises through ThrowOleError, with the code that ThrowOleError
  /// sends to AfxThrowMemoryException.
  /// </summary>
  [SpecialName]
  internal static unsafe ATL.CComBSTR* AssignComBstr(ATL.CComBSTR* self, ATL.CComBSTR* src)
  {
    char* copy;
    char* source = *(char**)src;
    if (source == null)
    {
      copy = null;
    }
    else
    {
      copy = SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source));
    }
    *(char**)self = copy;
    if (*(int*)src != 0 && copy == null)
    {
      ThrowOleError(-2147024882);
    }
    return self;
  }

  internal static unsafe char* CopyComBstr(ATL.CComBSTR* self)
  {
    char* source = *(char**)self;
    if (source == null)
    {
      return null;
    }
    return SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source));
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsComBstrEmpty(ATL.CComBSTR* self)
  {
    return *(int*)self == 0;
  }

  /// <summary>
  /// Sets the type field to 0, VT_EMPTY, so VariantCopy has nothing to free. On failure the variant
  /// is marked VT_ERROR (10), with the HRESULT in the value field at byte 8, before ThrowOleError
  /// runs.
  /// </summary>
  [SpecialName]
  internal static unsafe ATL.CComVariant* AssignComVariant(ATL.CComVariant* self, ATL.CComVariant* varSrc)
  {
    *(short*)self = 0;
    int hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
    if (hr < 0)
    {
      *(short*)self = 10;
      *(int*)((nint)self + 8) = hr;
      ThrowOleError(hr);
    }
    return self;
  }

  internal static unsafe int CopyComVariant(ATL.CComVariant* self, tagVARIANT* pSrc)
  {
    return VariantCopy((tagVARIANT*)self, pSrc);
  }

  /// <summary>
  /// Copies into a variant that is already valid. On failure it applies the same VT_ERROR marking
  /// as AssignComVariant.
  /// </summary>
  internal static unsafe void SetComVariant(ATL.CComVariant* self, tagVARIANT* pSrc)
  {
    int hr = VariantCopy((tagVARIANT*)self, pSrc);
    if (hr < 0)
    {
      *(short*)self = 10;
      *(int*)((nint)self + 8) = hr;
      ThrowOleError(hr);
    }
  }

  [SpecialName]
  internal static unsafe ATL.CFileTimeSpan* AssignFileTimeSpan(ATL.CFileTimeSpan* self, ATL.CFileTimeSpan* span)
  {
    *(long*)self = *(long*)span;
    return self;
  }

  internal static int _AfxInitManaged()
  {
    return 0;
  }

  /// <summary>
  /// Only constructs a fresh empty CString at byte 20 of self; nothing is copied from arSrc.
  /// </summary>
  [SpecialName]
  internal static unsafe CArchive* AssignArchive(CArchive* self, CArchive* arSrc)
  {
    ConstructString((CString*)((nint)self + 20));
    return self;
  }

  [SpecialName]
  internal static unsafe CDumpContext* AssignDumpContext(CDumpContext* self, CDumpContext* dcSrc)
  {
    return self;
  }

  /// <summary>
  /// Moves ownership: the source slot is zeroed and self takes the handle, so afterwards only one
  /// CHandle holds it.
  /// </summary>
  [SpecialName]
  internal static unsafe ATL.CHandle* MoveHandle(ATL.CHandle* self, ATL.CHandle* other)
  {
    void* handle = *(void**)other;
    *(int*)other = 0;
    *(void**)self = handle;
    return self;
  }

  internal static unsafe void SetHandleValue(ATL.CHandle* self, void* handle)
  {
    *(void**)self = handle;
  }

  /// <summary>
  /// Gives up the handle without closing it and zeroes the slot.
  /// </summary>
  internal static unsafe void* DetachHandle(ATL.CHandle* self)
  {
    void* handle = *(void**)self;
    *(int*)self = 0;
    return handle;
  }

  internal static unsafe ATL.CAtlReleaseManagedClassFactories* ForwardReleaseFactories(ATL.CAtlReleaseManagedClassFactories* self)
  {
    return self;
  }

  /// <summary>
  /// Registers ReleaseManagedClassFactoriesAtExit with _atexit_m so that it runs during module exit
  /// processing.
  /// </summary>
  internal static unsafe void RegisterExitCleanup()
  {
    _atexit_m((delegate*<void>)(&ReleaseManagedClassFactoriesAtExit));
  }

  /// <summary>
  /// CRegKey layout: the key handle at 0 and two 4-byte fields at 4 and 8. The handle moves to
  /// self, both objects get those two fields zeroed, and the source is left holding nothing.
  /// </summary>
  [SpecialName]
  internal static unsafe ATL.CRegKey* MoveRegKey(ATL.CRegKey* self, ATL.CRegKey* key)
  {
    HKEY__* handle = *(HKEY__**)key;
    *(int*)key = 0;
    *(int*)((nint)key + 4) = 0;
    *(int*)((nint)key + 8) = 0;
    *(HKEY__**)self = handle;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return self;
  }

  internal static unsafe HKEY__* DetachRegKey(ATL.CRegKey* self)
  {
    HKEY__* handle = *(HKEY__**)self;
    *(int*)self = 0;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
    return handle;
  }

  /// <summary>
  /// Takes the key without closing any key that self already held, and zeroes the fields at 4 and
  /// 8.
  /// </summary>
  internal static unsafe void AttachRegKey(ATL.CRegKey* self, HKEY__* hKey)
  {
    *(HKEY__**)self = hKey;
    *(int*)((nint)self + 4) = 0;
    *(int*)((nint)self + 8) = 0;
  }

  internal static unsafe CUnmanagedAudioDeviceWrapper* AssignAudioDeviceWrapper(CUnmanagedAudioDeviceWrapper* self, CUnmanagedAudioDeviceWrapper* other)
  {
    return self;
  }

  internal static unsafe CUnmanagedAudioDeviceWrapper* ForwardAudioDeviceWrapper(CUnmanagedAudioDeviceWrapper* self)
  {
    return self;
  }

  internal static unsafe void ResetAudioDeviceWrapper(CUnmanagedAudioDeviceWrapper* self)
  {
  }

  /// <summary>
  /// An AudioDevice starts with its CString name, so constructing and destroying it only touch that
  /// field.
  /// </summary>
  internal static unsafe AudioDevice* ConstructAudioDevice(AudioDevice* self)
  {
    ConstructString((CString*)self);
    return self;
  }

  internal static unsafe void DestroyAudioDevice(AudioDevice* self)
  {
    ReleaseString((CString*)self);
  }

  /// <summary>
  /// Appends by growing the size at byte 8 by one, then copies the name and the int at byte 4 into
  /// the new 8-byte slot of the data block pointed to from byte 4. For example, size 2 places the
  /// element at data + 16 and returns 2. A negative size raises the invalid-argument exception
  /// first.
  /// </summary>
  internal static unsafe int AddAudioDevice(AudioDeviceArray* self, AudioDevice* newElement)
  {
    int index = *(int*)((nint)self + 8);
    if (index < 0)
    {
      AfxThrowInvalidArgException();
    }
    SetAudioDeviceArraySize(self, index + 1, -1);
    AudioDevice* slot = (AudioDevice*)(index * 8 + *(int*)((nint)self + 4));
    CopyConstructString((CString*)slot, (CString*)newElement);
    *(int*)((nint)slot + 4) = *(int*)((nint)newElement + 4);
    return index;
  }

  internal static unsafe void* ScalarDeleteAudioDevice(AudioDevice* self, uint flags)
  {
    ReleaseString((CString*)self);
    if ((flags & 1u) != 0u)
    {
      delete(self);
    }
    return self;
  }

  /// <summary>
  /// Grows the array when nIndex is at or past the size, so nIndex 5 on a size-2 array gives size
  /// 6. A negative index raises the invalid-argument exception.
  /// </summary>
  internal static unsafe void SetAudioDeviceAt(AudioDeviceArray* self, int nIndex, AudioDevice* newElement)
  {
    if (nIndex < 0)
    {
      AfxThrowInvalidArgException();
    }
    if (nIndex >= *(int*)((nint)self + 8))
    {
      SetAudioDeviceArraySize(self, nIndex + 1, -1);
    }
    AudioDevice* slot = (AudioDevice*)(nIndex * 8 + *(int*)((nint)self + 4));
    CopyConstructString((CString*)slot, (CString*)newElement);
    *(int*)((nint)slot + 4) = *(int*)((nint)newElement + 4);
  }

  internal static unsafe AudioDevice* AssignAudioDevice(AudioDevice* self, AudioDevice* other)
  {
    CopyConstructString((CString*)self, (CString*)other);
    *(int*)((nint)self + 4) = *(int*)((nint)other + 4);
    return self;
  }

  /// <summary>
  /// Maps a CRT error code: 0 and 80 come back unchanged, 12 raises the memory exception, 22 and 34
  /// raise the invalid-argument exception, and any other code raises the invalid-argument exception
  /// and returns 0 if that call returns.
  /// </summary>
  internal static int AfxCrtErrorCheck(int error)
  {
    switch (error)
    {
      case 0:
      case 80:
        return error;
      case 12:
        AfxThrowMemoryException();
        AfxThrowInvalidArgException();
        return error;
      case 22:
      case 34:
        AfxThrowInvalidArgException();
        return error;
      default:
        AfxThrowInvalidArgException();
        return 0;
    }
  }

  /// <summary>
  /// Routes the memcpy_s result the same way as AfxCrtErrorCheck, returning normally for 0 and 80.
  /// </summary>
  internal static unsafe void SafeMemoryCopy(void* _S1, uint _S1max, void* _S2, uint _N)
  {
    switch (memcpy_s(_S1, _S1max, _S2, _N))
    {
      case 0:
      case 80:
        return;
      case 12:
        AfxThrowMemoryException();
        AfxThrowInvalidArgException();
        AfxThrowInvalidArgException();
        return;
      case 22:
      case 34:
        AfxThrowInvalidArgException();
        AfxThrowInvalidArgException();
        return;
      default:
        AfxThrowInvalidArgException();
        return;
    }
  }

  /// <summary>
  /// Allocates 56 bytes and constructs the ManagedRecorderUI there with the language code and video
  /// flag. A null allocation leaves a null pointer in self. If the constructor throws, the finally
  /// frees the block before the exception leaves.
  /// </summary>
  internal static unsafe CUnmanagedRecorderUI* InitUnmanagedRecorder(CUnmanagedRecorderUI* self, CString* strLanguageCode, [MarshalAs(UnmanagedType.U1)] bool bVideoFeatureAvailable)
  {
    ManagedRecorderUI* memory = (ManagedRecorderUI*)AllocateMemory(56u);
    bool constructed = false;
    ManagedRecorderUI* recorder;
    try
    {
      if (memory != null)
      {
        recorder = ConstructManagedRecorderUI(memory, strLanguageCode, bVideoFeatureAvailable);
      }
      else
      {
        recorder = null;
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete(memory);
      }
    }
    *(ManagedRecorderUI**)self = recorder;
    return self;
  }

  /// <summary>
  /// A null recorder is skipped. Otherwise DestroyManagedRecorderUI runs before the memory is freed.
  /// </summary>
  internal static unsafe void DestroyUnmanagedRecorder(CUnmanagedRecorderUI* self)
  {
    ManagedRecorderUI* recorder = *(ManagedRecorderUI**)self;
    if (recorder != null)
    {
      DestroyManagedRecorderUI(recorder);
      delete(recorder);
    }
  }

  internal static unsafe void* ScalarDeleteRecorder(ManagedRecorderUI* self, uint flags)
  {
    DestroyManagedRecorderUI(self);
    if ((flags & 1u) != 0u)
    {
      delete(self);
    }
    return self;
  }

  /// <summary>
  /// Each of these CUnmanagedRecorderUI methods reads the ManagedRecorderUI pointer at offset 0 and
  /// passes the call to the matching wrapper. The pointer is used as read, with no null check.
  /// </summary>
  internal static unsafe void SetRecorderVolume(CUnmanagedRecorderUI* self, int nVolumeLevel)
  {
    SetAudioVolume(*(ManagedRecorderUI**)self, nVolumeLevel);
  }

  internal static unsafe void GetRecorderAudioSelection(CUnmanagedRecorderUI* self, CString* strSelectedAudioDeviceName, bool* bMuteMic, bool* bMuteSystemAudio)
  {
    GetAudioSelection(*(ManagedRecorderUI**)self, strSelectedAudioDeviceName, bMuteMic, bMuteSystemAudio);
  }

  internal static unsafe void SetRecorderDuration(CUnmanagedRecorderUI* self, uint dwDuration)
  {
    SetVideoDuration(*(ManagedRecorderUI**)self, dwDuration);
  }

  internal static unsafe void NotifyRecorderInitializedUnmanaged(CUnmanagedRecorderUI* self)
  {
    NotifyRecorderInitialized(*(ManagedRecorderUI**)self);
  }

  /// <summary>
  /// Maps each listed CaptureState to one notification; any other value is ignored.
  /// </summary>
  internal static unsafe void DispatchRecorderState(CUnmanagedRecorderUI* self, CaptureState state)
  {
    switch (state)
    {
      case CaptureState.Reset:
        NotifyRecorderReset(*(ManagedRecorderUI**)self);
        break;
      case CaptureState.Countdown:
        NotifyCountdownBegin(*(ManagedRecorderUI**)self);
        break;
      case CaptureState.Capturing:
        NotifyRecorderCapture(*(ManagedRecorderUI**)self);
        break;
      case CaptureState.Paused:
        NotifyRecorderPaused(*(ManagedRecorderUI**)self);
        break;
      case CaptureState.Stopped:
        NotifyRecorderStopped(*(ManagedRecorderUI**)self);
        break;
    }
  }

  internal static unsafe int GetRecorderDeviceId(CUnmanagedRecorderUI* self)
  {
    return GetSelectedAudioDeviceId(*(ManagedRecorderUI**)self);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ConfirmRecorderCancel(CUnmanagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bShowRestartButton)
  {
    return ConfirmCancelRecording(*(ManagedRecorderUI**)self, bShowRestartButton);
  }

  internal static unsafe void ShowRecorderFinalize(CUnmanagedRecorderUI* self)
  {
    ShowFinalizeMessage(*(ManagedRecorderUI**)self);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool SetRecorderMuted(CUnmanagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bMute)
  {
    return SetMuted(*(ManagedRecorderUI**)self, bMute);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool SetRecorderSystemMute(CUnmanagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bMute)
  {
    return SetMuteSystemAudio(*(ManagedRecorderUI**)self, bMute);
  }

  internal static unsafe void DisableRecorderButtons(CUnmanagedRecorderUI* self)
  {
    DisableCancelRestartButtons(*(ManagedRecorderUI**)self);
  }

  internal static unsafe void UpdateRecorderDesktop(CUnmanagedRecorderUI* self)
  {
    UpdateDesktopImage(*(ManagedRecorderUI**)self);
  }

  internal static unsafe void PrepareRecorderCapture(CUnmanagedRecorderUI* self, [MarshalAs(UnmanagedType.U1)] bool bVideoOnlyMode, [MarshalAs(UnmanagedType.U1)] bool bDisableVisualEffects)
  {
    PrepareNewCapture(*(ManagedRecorderUI**)self, bVideoOnlyMode, bDisableVisualEffects);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool IsRecorderVideoMode(CUnmanagedRecorderUI* self)
  {
    return IsVideoMode(*(ManagedRecorderUI**)self);
  }

  /// <summary>
  /// Prepares all 16 headers, whose pointers start at byte 88, on the device handle at byte 4.
  /// Success sets the flag at byte 20 and returns 1. The first nonzero result returns 0, leaving
  /// the flag unset and the headers before it still prepared.
  /// </summary>
  internal static unsafe int PrepareWaveHeaders(WaveInHelper* self)
  {
    HWAVEIN__** device = (HWAVEIN__**)((nint)self + 4);
    wavehdr_tag** headers = (wavehdr_tag**)((nint)self + 88);
    for (int index = 0; index < 16; index++)
    {
      if (waveInPrepareHeader(*device, headers[index], WaveHeaderSize) != 0u)
      {
        return 0;
      }
    }
    *(int*)((nint)self + 20) = 1;
    return 1;
  }

  /// <summary>
  /// Advances the ring index at byte 12 first, wraps 16 back to 0, and then returns that header.
  /// For example, index 15 moves to 0 and returns header 0, while index 0 returns header 1.
  /// </summary>
  internal static unsafe wavehdr_tag* NextWaveHeader(WaveInHelper* self)
  {
    *(int*)((nint)self + 12) = *(int*)((nint)self + 12) + 1;
    if ((uint)(*(int*)((nint)self + 12)) >= 16u)
    {
      *(int*)((nint)self + 12) = 0;
    }
    return *(wavehdr_tag**)(*(int*)((nint)self + 12) * 4 + (nint)self + 88);
  }

  /// <summary>
  /// Zeroes both 16-entry pointer arrays in one pass: the buffers at byte 24 (slot - 64) and the
  /// headers at byte 88. No memory is freed.
  /// </summary>
  internal static unsafe void ClearWaveHeaders(WaveInHelper* self)
  {
    byte* slot = (byte*)self + 88;
    for (uint remaining = 16u; remaining > 0u; remaining--)
    {
      *(int*)(slot - 64) = 0;
      *(int*)slot = 0;
      slot += 4;
    }
  }

  /// <summary>
  /// For each of the 16 slots, unlocks and frees the header block at byte 88 + 4i and the buffer at
  /// byte 24 + 4i, skipping null entries. The slots are not zeroed here; ClearWaveHeaders does
  /// that.
  /// </summary>
  internal static unsafe void FreeWaveBuffers(WaveInHelper* self)
  {
    byte* slot = (byte*)self + 24;
    for (uint remaining = 16u; remaining > 0u; remaining--)
    {
      void* header = *(void**)(slot + 64);
      if (header != null)
      {
        GlobalUnlock(header);
        GlobalFree(*(void**)(slot + 64));
      }
      void* buffer = *(void**)slot;
      if (buffer != null)
      {
        GlobalUnlock(buffer);
        GlobalFree(*(void**)slot);
      }
      slot += 4;
    }
  }

  /// <summary>
  /// Records at byte 0 whether the module is a DLL and at byte 4 its instance handle.
  /// InternalDllMain is sent reason 1 only for a DLL, and RunPostDllMainExit sends 0 later under
  /// the same test.
  /// </summary>
  internal static unsafe PostDllMain* InitPostDllMain(PostDllMain* self)
  {
    *(int*)self = AfxIsModuleDll();
    HINSTANCE__* instance = AfxGetInstanceHandleHelper();
    *(HINSTANCE__**)((nint)self + 4) = instance;
    if (*(int*)self != 0)
    {
      InternalDllMain(instance, 1u, null);
    }
    return self;
  }

  internal static unsafe void RunPostDllMainExit(PostDllMain* self)
  {
    if (*(int*)self != 0)
    {
      InternalDllMain(*(HINSTANCE__**)((nint)self + 4), 0u, null);
    }
  }

  /// <summary>
  /// Sends RawDllMain the attach reason with no instance. RunPostRawDllMainExit later sends the
  /// detach reason.
  /// </summary>
  internal static unsafe PostRawDllMain* InitPostRawDllMain(PostRawDllMain* self)
  {
    RawDllMain(null, 1u, null);
    return self;
  }

  internal static unsafe void RunPostRawDllMainExit(PostRawDllMain* self)
  {
    RawDllMain(null, 0u, null);
  }

  /// <summary>
  /// Sends the attach reason now and registers RunRawDllExit, so the detach reason is sent during
  /// module exit.
  /// </summary>
  internal static unsafe void RegisterRawDllExit()
  {
    RawDllMain(null, 1u, null);
    _atexit_m((delegate*<void>)(&RunRawDllExit));
  }

  internal static unsafe void RunRawDllExit()
  {
    RawDllMain(null, 0u, null);
  }

  /// <summary>
  /// True for any reason other than uint.MaxValue. IsVcclritRunning applies the same test to the
  /// vcclrit reason.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsDllMainRunning()
  {
    return __native_dllmain_reason != uint.MaxValue;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsDllProcessAttach()
  {
    return __native_dllmain_reason == 1u;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsDllProcessDetach()
  {
    return __native_dllmain_reason == 0u;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsVcclritRunning()
  {
    return __native_vcclrit_reason != uint.MaxValue;
  }

  /// <summary>
  /// True when the DllMain reason is uint.MaxValue, when the vcclrit reason is anything but
  /// uint.MaxValue, or when the DllMain reason is neither 1 nor 0. For example, DllMain reason 1
  /// with the vcclrit reason unset returns false, and DllMain reason 2 returns true.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsModuleUnloadPending()
  {
    if (__native_dllmain_reason == uint.MaxValue)
    {
      return true;
    }
    if (__native_vcclrit_reason != uint.MaxValue)
    {
      return true;
    }
    return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
  }

  /// <summary>
  /// Wraps both the original load failure and the exception raised while cleaning up after it.
  /// </summary>
  internal static void ThrowNestedModuleLoadError(Exception innerException, Exception nestedException)
  {
    throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
  }

  internal static void ThrowModuleLoadError(string errorMessage)
  {
    throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
  }

  internal static void ThrowModuleLoadErrorWithInner(string errorMessage, Exception innerException)
  {
    throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
  }

  internal static void AddUninitializeHandler(EventHandler handler)
  {
    CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
  }

  [SecuritySafeCritical]
  internal static unsafe Guid ToManagedGuid(_GUID* guid)
  {
    return new Guid(*(uint*)guid, *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
  }

  /// <summary>
  /// The cookie is not used, and the result is always 0.
  /// </summary>
  [SecuritySafeCritical]
  internal static unsafe int KeepAliveCookie(void* cookie)
  {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  /// <summary>
  /// &amp;&amp; binds tighter than ||, so this is true when per-process initializers exist and have
  /// not run, or when native initializers exist, have not run, and native startup is still
  /// uninitialized.
  /// </summary>
  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool ShouldRunStartup()
  {
    return HasPerProcessInitializers() && !InitializedPerProcess || HasNativeInitializers() && !InitializedNative && __native_startup_state == __enative_startup_state.__uninitialized;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsStartupPending()
  {
    return EnteredDefaultAppDomain;
  }

  /// <summary>
  /// These resets each return one guard, flag or state to its starting value and touch nothing
  /// else.
  /// </summary>
  internal static void ResetUnloadRegistered()
  {
    UnloadRegistered = 0;
  }

  internal static void ResetExitGuard()
  {
    UnloadGuard = 0;
  }

  internal static void ResetIsStarted()
  {
    IsStarted = false;
  }

  internal static void ResetInitState()
  {
    InitState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetLoadState()
  {
    LoadState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetCleanupState()
  {
    CleanupState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  internal static void ResetShutdownState()
  {
    ShutdownState = CrtImplementationDetails.Progress.State.NotStarted;
  }

  [SecurityCritical]
  internal static unsafe void ReportAppDomainInitFailure(CrtImplementationDetails.LanguageSupport* self)
  {
    // The message is stored before InitializeDefaultAppDomain runs, so a failure there reports the
    // default-appdomain stage.
    SetGcHandleMessage((ManagedHandle*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    InitializeDefaultAppDomain();
  }

  /// <summary>
  /// The stage message is stored before the handler is added, so a load failure caught after this
  /// point is reported as an unload-event registration failure.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* self)
  {
    SetGcHandleMessage((ManagedHandle*)self, "The C++ module failed to load during registration for the unload events.\n");
    AddUninitializeHandler(new EventHandler(OnAppDomainUnload));
  }

  [SecurityCritical]
  internal static void RunAppExitCallback()
  {
    _app_exit_callback();
  }

  /// <summary>
  /// Order matters: the exit callbacks run first, then the start flags are cleared. _cexit and the
  /// reset to uninitialized happen only while InitializedNativeFromConstructor is set. It is then
  /// cleared, so a second call skips them. The cookie is unused and the result is always 0.
  /// </summary>
  [SecurityCritical]
  internal static unsafe int RunModuleExitCallback(void* cookie)
  {
    _exit_callback();
    InitializedPerProcess = false;
    if (InitializedNativeFromConstructor)
    {
      _cexit();
      __native_startup_state = __enative_startup_state.__uninitialized;
      InitializedNativeFromConstructor = false;
    }
    InitializedNative = false;
    return 0;
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [PrePrepareMethod]
  [SecurityCritical]
  internal static void OnAppDomainUnload(object source, EventArgs arguments)
  {
    // Runs only when unload registration is set, and only for the first caller, because
    // Interlocked.Exchange returns the earlier 0 to exactly one thread.
    if (UnloadRegistered != 0 && Interlocked.Exchange(ref UnloadGuard, 1) == 0)
    {
      // The decrement result is taken before the exit callbacks run. Only the caller that brings
      // AppDomainCount to zero calls CleanupModule afterwards.
      bool lastReference = Interlocked.Decrement(ref AppDomainCount) == 0;
      RunAppExitCallback();
      if (lastReference)
      {
        CleanupModule();
      }
    }
  }

  /// <summary>
  /// Releases the reference that LoadModuleSafely took: it runs the exit callback and, for the last
  /// domain, CleanupModule. A failure during this cleanup is rethrown together with the original
  /// error.
  /// </summary>
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void HandleLoadFailure(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
  {
    try
    {
      bool lastReference = Interlocked.Decrement(ref AppDomainCount) == 0;
      RunAppExitCallback();
      if (lastReference)
      {
        CleanupModule();
      }
    }
    catch (Exception nestedException)
    {
      ThrowNestedModuleLoadError(innerException, nestedException);
    }
  }

  /// <summary>
  /// Allocates the handle with a null target. Stage messages are stored into it later through
  /// SetGcHandleMessage.
  /// </summary>
  [SecurityCritical]
  internal static unsafe CrtImplementationDetails.LanguageSupport* InitLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
  {
    InitGcHandleNull((ManagedHandle*)self);
    return self;
  }

  [SecurityCritical]
  internal static unsafe void FreeLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
  {
    FreeGcHandle((ManagedHandle*)self);
  }

  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void LoadModuleSafely(CrtImplementationDetails.LanguageSupport* self)
  {
    // Records whether AppDomainCount was incremented, so the catch releases only a reference that was
    // actually taken.
    bool referenced = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      // The generic message is stored first, so a failure that happens before any later stage
      // message is set is reported with it.
      SetGcHandleMessage((ManagedHandle*)self, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      // The increment sits in the finally of an empty try inside a constrained region. Such a
      // finally runs without interruption by a thread abort, so AppDomainCount and referenced always change
      // together.
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref AppDomainCount);
        referenced = true;
      }
      // InitializeModule runs only after the count is taken, so any failure it raises leaves a
      // reference for HandleLoadFailure to release.
      InitializeModule(self);
    }
    catch (Exception error)
    {
      if (referenced)
      {
        HandleLoadFailure(self, error);
      }
      // The thrown error carries the last stage message stored in the handle, with the original
      // exception as its inner exception.
      ThrowModuleLoadErrorWithInner(GetGcHandleMessage((ManagedHandle*)self), error);
    }
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  internal static unsafe ManagedHandle* InitGcHandleNull(ManagedHandle* self)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(null);
    *(void**)self = handle.ToPointer();
    return self;
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe void FreeGcHandle(ManagedHandle* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Free();
    *(int*)self = 0;
  }

  /// <summary>
  /// Replaces the target of a handle that is already allocated; the handle pointer in the slot
  /// stays the same.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe ManagedHandle* SetGcHandleMessage(ManagedHandle* self, string message)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    handle.Target = message;
    return self;
  }

  [SecuritySafeCritical]
  internal static unsafe string GetGcHandleMessage(ManagedHandle* self)
  {
    IntPtr pointer = new IntPtr(*(void**)self);
    GCHandle handle = GCHandle.FromIntPtr(pointer);
    return (string)handle.Target;
  }

  /// <summary>
  /// Returns the GCHandle rebuilt from ManagedHandle as a boxed value, or null when no handle
  /// pointer is stored.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe ValueType GetManagedHandleValue()
  {
    if (ManagedHandle != null)
    {
      IntPtr pointer = new IntPtr(ManagedHandle);
      return (ValueType)GCHandle.FromIntPtr(pointer);
    }
    return null;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static unsafe void SetManagedHandleValue(object value)
  {
    // ManagedHandle is cleared before StoreLockObject receives the new value.
    ManagedHandle = null;
    StoreLockObject(value);
  }

  [DebuggerStepThrough]
  [SecuritySafeCritical]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasLockObject()
  {
    return GetLockObject() != null;
  }

  /// <summary>
  /// When no lock object exists, creates one and resets the count, then counts this caller. For
  /// example, the first call stores an object and leaves the count at 1, and a second call raises
  /// it to 2.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void IncrementReference()
  {
    if (!HasLockObject())
    {
      SetManagedHandleValue(new object());
      ReferenceCount = 0;
    }
    ReferenceCount = ReferenceCount + 1;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void DecrementReference()
  {
    // Calls must pair with IncrementReference. FreeLockObject runs when the count reaches zero, and an
    // unpaired call takes the count below zero.
    ReferenceCount = ReferenceCount - 1;
    if (ReferenceCount == 0)
    {
      FreeLockObject();
    }
  }

  /// <summary>
  /// Calls Monitor.Enter on the stored lock object. Monitor throws ArgumentNullException if
  /// GetLockObject returns null.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void EnterLock()
  {
    Monitor.Enter(GetLockObject());
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  internal static void ExitLock()
  {
    Monitor.Exit(GetLockObject());
  }

  /// <summary>
  /// Enters the monitor only if a lock object exists, and returns whether it did.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryEnterLock()
  {
    bool entered = false;
    if (HasLockObject())
    {
      EnterLock();
      entered = true;
    }
    return entered;
  }

  [SecurityCritical]
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryExitLock()
  {
    bool exited = false;
    if (HasLockObject())
    {
      ExitLock();
      exited = true;
    }
    return exited;
  }

  /// <summary>
  /// Takes a reference, creating the lock object if needed, and reports whether one is now present.
  /// EndAtexitLock releases that reference.
  /// </summary>
  [SecurityCritical]
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool BeginAtexitLock()
  {
    IncrementReference();
    return HasLockObject();
  }

  [DebuggerStepThrough]
  [SecurityCritical]
  internal static void EndAtexitLock()
  {
    DecrementReference();
  }

  /// <summary>
  /// Appends func to an encoded exit list while holding the lock. Returns 0 when the entry is
  /// stored, and -1 for a null func, when no lock object exists, or when memory runs out.
  /// </summary>
  [SecurityCritical]
  internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
  {
    delegate*<void> registered = null;
    if (func == null)
    {
      return -1;
    }
    if (TryEnterLock())
    {
      try
      {
        try
        {
          delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
          delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
          // used is measured in bytes; entries are 4 bytes, so used >> 2 is the entry count.
          int used = (int)((nint)end - (nint)begin);
          // Grows when the list is full, since size - 1 < count means the count has reached the
          // size. For example, size 32 with 32 entries grows, but with 31 entries it does not. A
          // size of 0 wraps to uint.MaxValue, which never triggers growth.
          if (*__pexit_list_size - 1u < ((uint)used >> 2))
          {
            try
            {
              // Grows the block by its current byte size, capped at 2048 bytes, and the capacity
              // by the same amount in entries, capped at 512. For example, 32 entries (128 bytes)
              // become 64 (256 bytes), and 1024 entries (4096 bytes) become 1536 (6144 bytes).
              uint bytes = *__pexit_list_size * 4u;
              uint growth;
              if (bytes < 2048u)
              {
                growth = bytes;
              }
              else
              {
                growth = 2048u;
              }
              IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(bytes + growth)));
              // end is rebuilt from its byte offset, because ReAllocHGlobal may move the block.
              end = (delegate*<void>*)((nint)block.ToPointer() + used);
              begin = (delegate*<void>*)block.ToPointer();
              uint size = *__pexit_list_size;
              uint increment;
              if (512u < size)
              {
                increment = 512u;
              }
              else
              {
                increment = size;
              }
              *__pexit_list_size = size + increment;
            }
            catch (OutOfMemoryException)
            {
              // On out-of-memory a smaller reallocation of two more entries is tried. end is rebased
              // onto the new block by its distance from the old begin.
              IntPtr block = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4u + 8u)));
              end = (delegate*<void>*)((nint)block.ToPointer() - (nint)begin + (nint)end);
              begin = (delegate*<void>*)block.ToPointer();
              *__pexit_list_size = *__pexit_list_size + 2u;
            }
          }
          *end = func;
          // The new entry is written at end and end moves past it. Both bounds are then encoded
          // and stored again, so the stored list changes only after the write succeeds.
          end = end + 1;
          registered = func;
          *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
          *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
        }
        catch (OutOfMemoryException)
        {
        }
      }
      finally
      {
        // Once the lock has been entered it is released on every path, including the out-of-memory
        // path.
        TryExitLock();
      }
      if (registered != null)
      {
        return 0;
      }
    }
    return -1;
  }

  /// <summary>
  /// Starts the module exit list with a 128-byte block, 32 entries of 4 bytes, and stores begin and
  /// end encoded and equal. Returns 1 only when the lock reference yields a lock object; otherwise
  /// nothing is allocated and the result is 0.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe int _initatexit_m()
  {
    int result = 0;
    if (BeginAtexitLock())
    {
      IntPtr block = Marshal.AllocHGlobal(128);
      __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
      __onexitend_m = __onexitbegin_m;
      __exit_list_size = 32u;
      result = 1;
    }
    return result;
  }

  /// <summary>
  /// Same setup for the app-domain list, except the result is 1 even when no lock object is present
  /// and nothing was allocated.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe int _initatexit_app_domain()
  {
    if (BeginAtexitLock())
    {
      IntPtr block = Marshal.AllocHGlobal(128);
      __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
      __onexitend_app_domain = __onexitbegin_app_domain;
      __exit_list_size_app_domain = 32u;
    }
    return 1;
  }

  /// <summary>
  /// Module of the ThisModule type, used as the scope for resolving method tokens.
  /// </summary>
  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle()
  {
    return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
  }

  /// <summary>
  /// The value passed in is a metadata method token, not a callable pointer. It is resolved against
  /// this module, and the real function pointer is returned.
  /// </summary>
  [DebuggerStepThrough]
  [SecurityCritical]
  internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
  {
    ModuleHandle module = GetThisModuleHandle();
    RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
    IntPtr pointer = method.GetFunctionPointer();
    return (delegate*<void*>)pointer.ToPointer();
  }
}
