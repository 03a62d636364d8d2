#define DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;
using CaptureDotNet;
using SnagitCommonDotNet.Utilities;

#pragma warning disable 0067

public partial class ManagedProfile : VmBase, IProfile
{
    /// <summary>
    /// Profile fields load lazily from the native profile manager on the first read of any proxied
    /// property.
    /// </summary>
    bool _hasLoadedProfile;

    unsafe CaptureInterop.IProfileManager* _pProfileManager;

    string _ProfileId;
    string _Name;
    IList<Guid> _Outputs;
    CaptureMode _captureMode;
    Key _hotKey;
    ModifierKeys _hotKeyModifiers;
    ModifierKeys _pendingModifiers;
    Key? _pendingKey;
    HotKeyStateEnum _hotKeyState;
    bool _hotKeyValid;
    string _hotKeyError;
    string _tooltip;

    public unsafe ManagedProfile(string profileId, CaptureInterop.IProfileManager* pProfileManager)
    {
        _hasLoadedProfile = false;

        _ProfileId = profileId;
        _Name = "";
        _Outputs = new List<Guid>();
        _captureMode = CaptureMode.None;
        _hotKey = Key.None;
        _hotKeyModifiers = ModifierKeys.None;
        _pendingKey = null;
        _pendingModifiers = ModifierKeys.None;
        _hotKeyState = HotKeyStateEnum.Check;
        _hotKeyValid = true;
        _hotKeyError = "";
        _tooltip = "";

        _pProfileManager = pProfileManager;
    }

    /// <summary>
    /// Proxy property that returns the profile name
    /// </summary>
    public virtual string Name
    {
        // Reading any of Name, Mode, Outputs, HotKey or HotKeyModifiers triggers the load if it
        // has not happened yet.
        get
        {
            if (!_hasLoadedProfile)
            {
                LoadProfileConfig();
            }
            return _Name;
        }
        set
        {
            _Name = value;
            OnPropertyChanged("Name");
        }
    }

    /// <summary>
    /// Proxy property that returns the capture mode of the profile
    /// </summary>
    public virtual CaptureMode Mode
    {
        get
        {

            if (!_hasLoadedProfile)
            {
                LoadProfileConfig();
            }
            return _captureMode;
        }
        set
        {
            _captureMode = value;
            OnPropertyChanged("Mode");
        }
    }

    /// <summary>
    /// Proxy property that returns the outputs of the profile
    /// </summary>
    public virtual IList<Guid> Outputs
    {
        get
        {
            if (!_hasLoadedProfile)
            {
                LoadProfileConfig();
            }
            return _Outputs;
        }
        // Unlike the other setters, this one raises no change notification.
        set
        {
            _Outputs = value;
        }
    }

    /// <summary>
    /// Read-Only property that returns the profile ID
    /// </summary>
    public virtual string ProfileId
    {
        get { return _ProfileId; }
        set { _ProfileId = value; }
    }

    /// <summary>
    /// Proxy property that returns the hot key of the profile
    /// </summary>
    public virtual Key HotKey
    {
        get
        {
            if (!_hasLoadedProfile)
            {
                LoadProfileConfig();
            }
            return _hotKey;
        }
        set
        {
            // Clearing the hot key to Key.None moves the state to Delete, which feeds
            // OnNewHotKeyState.
            if (_hotKey != value)
            {
                _hotKey = value;
                OnPropertyChanged("HotKey");

                if (_hotKey == Key.None)
                {
                    HotKeyState = HotKeyStateEnum.Delete;
                }
            }
        }
    }

    /// <summary>
    /// Proxy property that returns the modifier keys of the profile hot key
    /// </summary>
    public virtual ModifierKeys HotKeyModifiers
    {
        get
        {
            if (!_hasLoadedProfile)
            {
                LoadProfileConfig();
            }
            return _hotKeyModifiers;
        }
        set
        {
            if (_hotKeyModifiers != value)
            {
                _hotKeyModifiers = value;
                OnPropertyChanged("HotKeyModifiers");
            }
        }
    }

    /// <summary>
    /// The pending key
    /// </summary>
    public virtual Key? PendingKey
    {
        get { return _pendingKey; }
        set
        {
            // A change is raised only when exactly one side is null, or when both have values and
            // they differ. Setting null over null does nothing.
            if ((_pendingKey.HasValue || value.HasValue)
                && (!_pendingKey.HasValue || !value.HasValue || _pendingKey.Value != value.Value))
            {
                _pendingKey = value;
                OnPropertyChanged("PendingKey");

                // Only a non-null pending key moves the state to CheckPending. Clearing the
                // pending key leaves the state as it was.
                if (_pendingKey.HasValue)
                {
                    HotKeyState = HotKeyStateEnum.CheckPending;
                }
            }
        }
    }

    /// <summary>
    /// The pending modifier key
    /// </summary>
    public virtual ModifierKeys PendingModifiers
    {
        get { return _pendingModifiers; }
        set
        {
            if (_pendingModifiers != value)
            {
                _pendingModifiers = value;
                OnPropertyChanged("PendingModifiers");
            }
        }
    }

    /// <summary>
    /// The state of the profile's hot key
    /// </summary>
    public virtual HotKeyStateEnum HotKeyState
    {
        get { return (_hotKeyState); }
        set
        {
            // OnNewHotKeyState runs only when the state actually changes, so setting the same
            // state twice reacts once.
            if (_hotKeyState != value)
            {
                _hotKeyState = value;
                OnPropertyChanged("HotKeyState");
                OnNewHotKeyState();
            }
        }
    }

    /// <summary>
    /// Indicates whether or not the profile's hot key is valid
    /// </summary>
    public virtual bool HotKeyValid
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return (_hotKeyValid); }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            if (_hotKeyValid != value)
            {
                _hotKeyValid = value;
                OnPropertyChanged("HotKeyValid");

                // A key that becomes valid clears its error text. A key that becomes invalid
                // leaves the error for its caller to set.
                if (_hotKeyValid)
                {
                    HotKeyError = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// The error text associated with an invalid hot key
    /// </summary>
    public virtual string HotKeyError
    {
        get { return (_hotKeyError); }
        set
        {
            if (_hotKeyError != value)
            {
                _hotKeyError = value;
                OnPropertyChanged("HotKeyError");
            }
        }
    }

    /// <summary>
    /// Tooltip to display in the output window.
    /// Note this only applies to static profiles and not shared profiles.
    /// </summary>
    public virtual string Tooltip
    {
        get { return (_tooltip); }
        set
        {
            if (_tooltip != value)
            {
                _tooltip = value;
                OnPropertyChanged("Tooltip");
            }
        }
    }

    /// <summary>
    /// Save and commit the pending hot key changes
    /// </summary>
    private void Assign()
    {
        // Requires a pending key. Without one, PendingKey.Value throws in release builds.
        Debug.Assert(PendingKey.HasValue);

        // The old key is read through the getters before the change, so a profile that has not
        // loaded yet gets loaded first, and a failed save can restore real values.
        Key oldHotKey = HotKey;
        ModifierKeys oldHotKeyModifiers = HotKeyModifiers;

        HotKey = PendingKey.Value;
        HotKeyModifiers = PendingModifiers;

        // Validity comes from whether the save succeeded. On failure the old key is restored
        // locally but not saved again.
        HotKeyValid = SaveProfileConfig();

        if (!HotKeyValid)
        {
            HotKey = oldHotKey;
            HotKeyModifiers = oldHotKeyModifiers;
        }

        // The pending key and modifiers are always cleared afterwards, whether the save worked or
        // not.
        Cancel();
    }

    /// <summary>
    /// Cancel the pending hot key
    /// </summary>
    private void Cancel()
    {
        PendingKey = null;
        PendingModifiers = ModifierKeys.None;
    }

    /// <summary>
    /// Delete the profile's hot key
    /// </summary>
    private void Delete()
    {
        // Doing a simple test again .PendingKey.HasValue vs HotKey != Keys.None
        // has proven that the pendingKey method works better, especially the
        // deleting of a hot key
        if (PendingKey != null)
        {
            // While a key is pending, deleting only discards the pending edit and leaves the saved
            // hot key alone.
            Cancel();
        }
        else
        {
            HotKey = Key.None;
            HotKeyModifiers = ModifierKeys.None;
            SaveProfileConfig();
        }
    }
}
