using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// The C++ runtime's start-up and exit glue for this module: state flags, the lock object behind the
// exit lists, and the lists of functions to run when the module or the application domain goes away.
// A C# assembly has no module constructor to start it: LoadModuleSafely is its entry.
internal partial class NativeModule
{
  /// <summary>DllMain's reason while it runs; uint.MaxValue outside it.</summary>
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;
  internal static __enative_startup_state __native_startup_state;
  /// <summary>Per-process initializers have run.</summary>
  internal static bool InitializedPerProcess;
  /// <summary>The default application domain has been entered.</summary>
  internal static bool EnteredDefaultAppDomain;
  /// <summary>Native initializers have run.</summary>
  internal static bool InitializedNative;
  /// <summary>Native initializers were run from the type constructor.</summary>
  internal static bool InitializedNativeFromConstructor;
  /// <summary>How many application domains hold the module.</summary>
  internal static int AppDomainCount;
  /// <summary>Capacity of the module exit list in 4-byte entries.</summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size;
  /// <summary>Begin and end of the module exit list, stored encoded like the app-domain list.</summary>
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_m;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_m;

  /// <summary>Whether the module has per-process initializers: a C# build has none.</summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasPerProcessInitializers()
  {
    return false;
  }

  /// <summary>Whether the module has native initializers: a C# build has none.</summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasNativeInitializers()
  {
    return false;
  }

  /// <summary>Initialises the default application domain: with no initializers, entering it is all.</summary>
  [SecurityCritical]
  internal static void InitializeDefaultAppDomain()
  {
    EnteredDefaultAppDomain = true;
  }

  /// <summary>
  /// The start sequence: the default-domain step and the unload registration each store their failure
  /// message first, so a failure there names the stage; the exit-list steps store none, so a failure in
  /// them reports the message stored before them.
  /// </summary>
  [SecurityCritical]
  internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* self)
  {
    IsStarted = true;
    if (ShouldRunStartup())
    {
      ReportAppDomainInitFailure(self);
    }
    InitState = CrtImplementationDetails.Progress.State.Started;
    _initatexit_m();
    InitState = CrtImplementationDetails.Progress.State.Finished;
    LoadState = CrtImplementationDetails.Progress.State.Started;
    _initatexit_app_domain();
    LoadState = CrtImplementationDetails.Progress.State.Finished;
    UnloadRegistered = 1;
    RegisterUnloadEvents(self);
  }

  /// <summary>Runs the module's exit callbacks once the last application domain lets it go.</summary>
  [SecurityCritical]
  internal static unsafe void CleanupModule()
  {
    CleanupState = CrtImplementationDetails.Progress.State.Started;
    RunModuleExitCallback(null);
    CleanupState = CrtImplementationDetails.Progress.State.Finished;
  }

  /// <summary>Stores the lock object in a new GCHandle kept in ManagedHandle.</summary>
  [SecurityCritical]
  internal static unsafe void StoreLockObject(object value)
  {
    ManagedHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
  }

  /// <summary>The lock object, or null while none is stored.</summary>
  [SecuritySafeCritical]
  internal static unsafe object GetLockObject()
  {
    return ManagedHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ManagedHandle)).Target;
  }

  /// <summary>Frees the lock object's handle once the last holder lets it go.</summary>
  [SecurityCritical]
  internal static unsafe void FreeLockObject()
  {
    if (ManagedHandle != null)
    {
      GCHandle.FromIntPtr(new IntPtr(ManagedHandle)).Free();
      ManagedHandle = null;
    }
  }

  /// <summary>Adds func to the module exit list; 0 once stored, -1 otherwise.</summary>
  [SecurityCritical]
  internal static unsafe int _atexit_m(delegate*<void> func)
  {
    fixed (uint* size = &__exit_list_size)
    fixed (delegate*<void>** end = &__onexitend_m)
    fixed (delegate*<void>** begin = &__onexitbegin_m)
    {
      return _atexit_helper(func, size, end, begin);
    }
  }

  [SecurityCritical]
  internal static unsafe void _exit_callback()
  {
    fixed (uint* size = &__exit_list_size)
    fixed (delegate*<void>** end = &__onexitend_m)
    fixed (delegate*<void>** begin = &__onexitbegin_m)
    {
      RunExitList(size, begin, end);
    }
  }

  [SecurityCritical]
  internal static unsafe void _app_exit_callback()
  {
    fixed (uint* size = &__exit_list_size_app_domain)
    fixed (delegate*<void>** end = &__onexitend_app_domain)
    fixed (delegate*<void>** begin = &__onexitbegin_app_domain)
    {
      RunExitList(size, begin, end);
    }
  }

  /// <summary>
  /// Calls the list's functions, the last registered first, each once: its slot is cleared to the
  /// encoded null before the call. The list is then freed and the lock object released.
  /// </summary>
  private static unsafe void RunExitList(uint* size, delegate*<void>** encodedBegin, delegate*<void>** encodedEnd)
  {
    if (*size == 0u)
    {
      return;
    }
    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*encodedBegin);
    delegate*<void>* end = (delegate*<void>*)DecodePointer(*encodedEnd);
    if (begin != null && end != null)
    {
      try
      {
        while (--end >= begin)
        {
          delegate*<void> entry = *end;
          if (entry != _encoded_null())
          {
            *end = (delegate*<void>)_encoded_null();
            entry();
          }
        }
      }
      finally
      {
        Marshal.FreeHGlobal(new IntPtr(begin));
        *encodedBegin = (delegate*<void>*)_encoded_null();
        *encodedEnd = *encodedBegin;
        *size = 0u;
        EndAtexitLock();
      }
    }
  }

  /// <summary>
  /// The exit-time destructor of the module's CAtlReleaseManagedClassFactories: this module registers
  /// no ATL class factories, so none is left to release.
  /// </summary>
  internal static void ReleaseManagedClassFactoriesAtExit()
  {
  }
}
