// Stand-in for the capture engine's managed contracts (CaptureDotNet), which belong to the larger program
// and cannot be had: only what part 001 calls.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace CaptureDotNet
{
    /// <summary>The engine's capture controller, as the UI sees it.</summary>
    public interface ICaptureController { }

    public enum CaptureMode
    {
        None
    }

    /// <summary>Where a hot-key edit stands, and the requests the UI makes of it.</summary>
    public enum HotKeyStateEnum
    {
        Check,
        CheckPending,
        Delete,
        Assign,
        Cancel
    }

    /// <summary>A capture profile as the UI edits it.</summary>
    public interface IProfile
    {
        string Name { get; set; }
        CaptureMode Mode { get; set; }
        IList<Guid> Outputs { get; set; }
        string ProfileId { get; set; }
        Key HotKey { get; set; }
        ModifierKeys HotKeyModifiers { get; set; }
        Key? PendingKey { get; set; }
        ModifierKeys PendingModifiers { get; set; }
        HotKeyStateEnum HotKeyState { get; set; }
        bool HotKeyValid { get; set; }
        string HotKeyError { get; set; }
        string Tooltip { get; set; }
    }
}
