using System;
using System.Collections.Generic;
using System.Windows.Input;
using CaptureDotNet;
using CaptureInterop;

/// <summary>
/// The profile's link to the engine's IProfileManager, through its vtable (thiscall): slot 0 is
/// bool GetProfile(const CString&amp; profileId, CSimpleProfile&amp; profile) and slot 1 is
/// bool SaveProfile(const CSimpleProfile&amp; profile). A CSimpleProfile (64 bytes) holds the capture
/// mode at 8, the outputs (a vector of GUIDs) at 12, the hot key's virtual-key code at 44, its
/// modifiers (MOD_ALT, MOD_CONTROL, MOD_SHIFT, MOD_WIN, the values of ModifierKeys) at 48 and the
/// name at 52.
/// </summary>
public partial class ManagedProfile
{
    private const int SimpleProfileSize = 64;

    /// <summary>
    /// Fills the backing fields from the profile manager; the flag is set first, so a failed load is
    /// not retried on every read.
    /// </summary>
    private unsafe void LoadProfileConfig()
    {
        _hasLoadedProfile = true;
        byte* profile = stackalloc byte[SimpleProfileSize];
        ConstructSimpleProfile(profile);
        try
        {
            if (!GetProfile((CSimpleProfile*)profile))
            {
                return;
            }
            _Name = NativeModule.StringFromAtlString((CString*)(profile + 52));
            _captureMode = (CaptureMode)(*(int*)(profile + 8));
            std.GuidVector* outputs = (std.GuidVector*)(profile + 12);
            var outputIds = new List<Guid>();
            for (uint index = 0; index < NativeModule.GetVectorSize(outputs); index++)
            {
                outputIds.Add(NativeModule.ToSystemGuid(NativeModule.GetGuidAt(outputs, index)));
            }
            _Outputs = outputIds;
            _hotKey = KeyInterop.KeyFromVirtualKey(*(int*)(profile + 44));
            _hotKeyModifiers = (ModifierKeys)(*(int*)(profile + 48));
        }
        finally
        {
            DestroySimpleProfile(profile);
        }
    }

    /// <summary>Writes the hot key back into the stored profile; true when the manager saved it.</summary>
    private unsafe bool SaveProfileConfig()
    {
        byte* profile = stackalloc byte[SimpleProfileSize];
        ConstructSimpleProfile(profile);
        try
        {
            if (!GetProfile((CSimpleProfile*)profile))
            {
                return false;
            }
            *(int*)(profile + 44) = KeyInterop.VirtualKeyFromKey(_hotKey);
            *(int*)(profile + 48) = (int)_hotKeyModifiers;
            var saveProfile = (delegate* unmanaged[Thiscall]<IProfileManager*, CSimpleProfile*, byte>)(*(void***)_pProfileManager)[1];
            return saveProfile(_pProfileManager, (CSimpleProfile*)profile) != 0;
        }
        finally
        {
            DestroySimpleProfile(profile);
        }
    }

    /// <summary>
    /// Carries out the request the state names, then returns the state to Check, so the same request
    /// can be made again.
    /// </summary>
    private void OnNewHotKeyState()
    {
        switch (_hotKeyState)
        {
            case HotKeyStateEnum.Assign:
                Assign();
                break;
            case HotKeyStateEnum.Cancel:
                Cancel();
                break;
            case HotKeyStateEnum.Delete:
                Delete();
                break;
            default:
                return;
        }
        HotKeyState = HotKeyStateEnum.Check;
    }

    private unsafe bool GetProfile(CSimpleProfile* profile)
    {
        byte* profileId = stackalloc byte[4];
        fixed (char* chars = _ProfileId ?? "")
        {
            NativeModule.ConstructStringFromChars((CString*)profileId, chars);
        }
        try
        {
            var getProfile = (delegate* unmanaged[Thiscall]<IProfileManager*, CString*, CSimpleProfile*, byte>)(*(void***)_pProfileManager)[0];
            return getProfile(_pProfileManager, (CString*)profileId, profile) != 0;
        }
        finally
        {
            NativeModule.ReleaseString((CString*)profileId);
        }
    }

    /// <summary>An empty profile: zero ints, empty strings and vectors.</summary>
    private static unsafe void ConstructSimpleProfile(byte* profile)
    {
        for (int offset = 0; offset < SimpleProfileSize; offset += 4)
        {
            *(int*)(profile + offset) = 0;
        }
        fixed (char* empty = "")
        {
            foreach (int offset in new[] { 4, 52, 56, 60 })
            {
                NativeModule.ConstructStringFromChars((CString*)(profile + offset), empty);
            }
        }
    }

    private static unsafe void DestroySimpleProfile(byte* profile)
    {
        foreach (int offset in new[] { 4, 52, 56, 60 })
        {
            NativeModule.ReleaseString((CString*)(profile + offset));
        }
        NativeModule.ReleaseVectorBase((std.GuidVector*)(profile + 12));
        NativeModule.DestroyStringVector((std.StringVector*)(profile + 28));
    }
}
