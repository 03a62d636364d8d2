using System;
using System.Runtime.InteropServices;
using CaptureDotNet;
using CaptureDotNet.RecorderUI;
using CaptureDotNet.Tutorial;

// Constructors and destructors of the native classes that bridge the engine to its WPF windows.
internal partial class NativeModule
{
  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  private unsafe delegate void OneClickAction(COneClick* self);

  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  [return: MarshalAs(UnmanagedType.U1)]
  private unsafe delegate bool OneClickQuery(COneClick* self);

  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  [return: MarshalAs(UnmanagedType.U1)]
  private unsafe delegate bool OneClickGroupRemoval(COneClick* self, CString* strGroupID);

  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  private unsafe delegate void OneClickSwitch(COneClick* self, [MarshalAs(UnmanagedType.U1)] bool value);

  /// <summary>The IOneClick functions in vtable order; kept here so the delegates stay alive.</summary>
  private static readonly unsafe Delegate[] OneClickFunctions =
  {
    new OneClickAction(HideOneClickWindow), new OneClickQuery(IsOneClickVisible),
    new OneClickAction(OneClickNoOp1), new OneClickAction(OneClickNoOp2), new OneClickAction(OneClickNoOp3),
    new OneClickAction(OneClickNoOp4), new OneClickAction(DisableOneClickUi), new OneClickAction(EnableOneClickUi),
    new OneClickGroupRemoval(RemoveProfileGroup), new OneClickSwitch(SetAutoCollapse)
  };

  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  private unsafe delegate void* TutorialDestructor(CUnmanagedTutorial* self, uint flags);

  [UnmanagedFunctionPointer(CallingConvention.ThisCall)]
  [return: MarshalAs(UnmanagedType.U1)]
  private unsafe delegate bool TutorialDialog(ManagedTutorial* self);

  /// <summary>
  /// The tutorial's functions in vtable order, which is assumed: the scalar-deleting destructor, then
  /// ShowTutorialDialog. Kept here so the delegates stay alive.
  /// </summary>
  private static readonly unsafe Delegate[] TutorialFunctions =
  {
    new TutorialDestructor(DeleteTutorial), new TutorialDialog(ShowTutorialDialog)
  };

  private static unsafe void** _oneClickVtable;
  private static unsafe void** _tutorialVtable;

  /// <summary>The vtable that points at functions, built on first use and kept in vtable.</summary>
  private static unsafe void** GetVtable(Delegate[] functions, ref void** vtable)
  {
    if (vtable == null)
    {
      var table = (void**)Marshal.AllocHGlobal(functions.Length * sizeof(void*)).ToPointer();
      for (int slot = 0; slot < functions.Length; slot++)
      {
        table[slot] = Marshal.GetFunctionPointerForDelegate(functions[slot]).ToPointer();
      }
      vtable = table;
    }
    return vtable;
  }

  /// <summary>
  /// COneClick's constructor: the IOneClick vtable at 0 points at the COneClick functions, and the
  /// new one-click window is rooted at 4 and at 12, where those functions read it.
  /// </summary>
  internal static unsafe COneClick* ConstructOneClick(COneClick* self)
  {
    *(void***)self = GetVtable(OneClickFunctions, ref _oneClickVtable);
    OneClickWindow window = new OneClickWindow();
    InitGcHandleOneClick((msclr.OneClickWindowAutoRoot*)((nint)self + 4), window);
    InitGcHandleWindow((OneClickWindowRoot*)((nint)self + 12), window);
    return self;
  }

  /// <summary>
  /// ManagedRecorderUI's constructor. Layout: the RecordingUI's handle at 0, the delegate map at 4
  /// (its proxy's handle at 8), and the last recording area handed on by the UI at 12: left, top,
  /// right and bottom, then the monitor at 28.
  /// </summary>
  internal static unsafe ManagedRecorderUI* ConstructManagedRecorderUI(ManagedRecorderUI* self, CString* strLanguageCode, [MarshalAs(UnmanagedType.U1)] bool bVideoFeatureAvailable)
  {
    RecordingUI recorder = new RecordingUI(StringFromAtlString(strLanguageCode), bVideoFeatureAvailable);
    InitRecordingHandle((RecordingUIRoot*)self, recorder);
    InitProxyHandle((DelegateProxyRoot*)((nint)self + 8));
    ManagedRecorderUI.delegate_proxy_type proxy = GetOrCreateDelegateProxy((msclr.delegate_map.@internal.DelegateProxyFactory*)((nint)self + 4), self);
    recorder.RecordingAreaResized += proxy.ResizeEventManagedCallback;
    return self;
  }

  /// <summary>
  /// ManagedRecorderUI's destructor: the proxy is unhooked and detached, so a late event cannot reach
  /// freed memory, and both handles are freed.
  /// </summary>
  internal static unsafe void DestroyManagedRecorderUI(ManagedRecorderUI* self)
  {
    DelegateProxyRoot* proxySlot = (DelegateProxyRoot*)((nint)self + 8);
    ManagedRecorderUI.delegate_proxy_type proxy = GetProxyTarget(proxySlot);
    if (proxy != null)
    {
      GetRecordingUITarget((RecordingUIRoot*)self).RecordingAreaResized -= proxy.ResizeEventManagedCallback;
      proxy.detach();
    }
    FreeProxyHandle(proxySlot);
    FreeRecordingHandle((RecordingUIRoot*)self);
  }

  /// <summary>
  /// Hands the engine the user's audio choices from the recorder window: the selected device's name
  /// and whether the microphone and the system audio are muted.
  /// </summary>
  internal static unsafe void GetAudioSelection(ManagedRecorderUI* self, CString* strSelectedAudioDeviceName, bool* bMuteMic, bool* bMuteSystemAudio)
  {
    RecordingUI recorder = GetRecordingUITarget((RecordingUIRoot*)self);
    string name = recorder.SelectedAudioDeviceName ?? "";
    fixed (char* chars = name)
    {
      AssignChars(strSelectedAudioDeviceName, chars, name.Length);
    }
    *bMuteMic = recorder.Muted;
    *bMuteSystemAudio = recorder.MuteSystemAudio;
  }

  /// <summary>
  /// Allocates the 8-byte CUnmanagedTutorial the engine shows its instruction page through; a failed
  /// allocation returns null, and the block is freed if the constructor throws.
  /// </summary>
  internal static unsafe ManagedTutorial* CreateTutorial()
  {
    CUnmanagedTutorial* memory = (CUnmanagedTutorial*)AllocateMemory(8u);
    bool constructed = false;
    try
    {
      CUnmanagedTutorial* tutorial = memory != null ? ConstructTutorial(memory) : null;
      constructed = true;
      return (ManagedTutorial*)tutorial;
    }
    finally
    {
      if (!constructed)
      {
        delete(memory);
      }
    }
  }

  /// <summary>
  /// CUnmanagedTutorial's constructor: the vtable at 0, and a new instruction page rooted at 4, where
  /// ShowTutorialDialog reads it.
  /// </summary>
  internal static unsafe CUnmanagedTutorial* ConstructTutorial(CUnmanagedTutorial* self)
  {
    *(void***)self = GetVtable(TutorialFunctions, ref _tutorialVtable);
    InitInstructionPage((InstructionPageRoot*)((nint)self + 4), new InstructionPage());
    return self;
  }

  /// <summary>CUnmanagedTutorial's destructor: frees the instruction page's handle at 4.</summary>
  internal static unsafe void DestroyTutorial(CUnmanagedTutorial* self)
  {
    FreeInstructionPage((InstructionPageRoot*)((nint)self + 4));
  }

  /// <summary>
  /// Hands a resize of the recording area to the native recorder: it is stored in the native object,
  /// where the engine reads it. The offsets (the area at 12, the monitor at 28) are assumed, as for
  /// ConstructManagedRecorderUI's layout.
  /// </summary>
  internal static unsafe void ResizeEventNative(ManagedRecorderUI* target, System.Drawing.Rectangle area, int monitor)
  {
    int* rect = (int*)((nint)target + 12);
    rect[0] = area.Left;
    rect[1] = area.Top;
    rect[2] = area.Right;
    rect[3] = area.Bottom;
    rect[4] = monitor;
  }
}
