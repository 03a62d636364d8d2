/*
 * Drives profile hot-key states through property setters, with a PropertyChanged listener that
 * records the raised property names so tests can check which notifications did not fire. Also
 * checks the level-to-percentage scaling, the empty device lists and the stop/start cycle of a
 * microphone listener.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using CaptureDotNet;
using CaptureInterop.AudioDevices;
using Xunit;

namespace Tests
{
    // What runs without the native engine: the hot-key rules that need no stored profile, the level
    // scaling, the device list when devices are not allowed, and restarting a stopped microphone.
    public class CaptureInteropTests
    {
        /// <summary>
        /// Subscribes through the INotifyPropertyChanged interface, so each raised property name is
        /// appended to the caller's list.
        /// </summary>
        private static unsafe ManagedProfile Profile(List<string> changes)
        {
            var profile = new ManagedProfile("profile-1", null);
            ((INotifyPropertyChanged)profile).PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            return profile;
        }

        [Fact]
        public void PendingKeyIsCheckedThenCancelledAndTheStateReturnsToCheck()
        {
            var changes = new List<string>();
            ManagedProfile profile = Profile(changes);
            profile.PendingKey = Key.F9;
            profile.PendingModifiers = ModifierKeys.Control;
            // Setting a pending key and modifiers is expected to move the state to CheckPending.
            Assert.Equal(HotKeyStateEnum.CheckPending, profile.HotKeyState);

            // Cancel is expected to clear both pending values and settle at Check rather than
            // staying at Cancel.
            profile.HotKeyState = HotKeyStateEnum.Cancel;
            Assert.Null(profile.PendingKey);
            Assert.Equal(ModifierKeys.None, profile.PendingModifiers);
            Assert.Equal(HotKeyStateEnum.Check, profile.HotKeyState);

            // Back at Check, the same request runs again.
            profile.PendingKey = Key.F10;
            profile.HotKeyState = HotKeyStateEnum.Cancel;
            Assert.Null(profile.PendingKey);
            Assert.Equal(HotKeyStateEnum.Check, profile.HotKeyState);
        }

        [Fact]
        public void DeleteWithAKeyPendingOnlyCancelsIt()
        {
            var changes = new List<string>();
            ManagedProfile profile = Profile(changes);
            profile.PendingKey = Key.A;
            // Delete while a key is pending must only drop the pending key; the stored hot key's
            // notifications must not fire, and the recorded changes list proves that.
            profile.HotKeyState = HotKeyStateEnum.Delete;
            Assert.Null(profile.PendingKey);
            Assert.Equal(HotKeyStateEnum.Check, profile.HotKeyState);
            Assert.DoesNotContain("HotKey", changes);
            Assert.DoesNotContain("HotKeyModifiers", changes);
        }

        [Fact]
        public void KeyThatBecomesValidClearsItsError()
        {
            ManagedProfile profile = Profile(new List<string>());
            profile.HotKeyValid = false;
            profile.HotKeyError = "Already in use";
            Assert.Equal("Already in use", profile.HotKeyError);
            // Becoming valid is expected to reset the error to the empty string, not to null.
            profile.HotKeyValid = true;
            Assert.Equal("", profile.HotKeyError);
        }

        [Fact]
        public void VolumeIsScaledToAPercentageOfTheSixteenBitPeak()
        {
            Assert.Equal(0, DeviceVolumeListener.GetMaxVolumeAsPercentage(0));
            // 16383 of the 32767 peak is 49.998 percent and is expected back as 49, so the result
            // is truncated rather than rounded.
            Assert.Equal(49, DeviceVolumeListener.GetMaxVolumeAsPercentage(16383));
            Assert.Equal(100, DeviceVolumeListener.GetMaxVolumeAsPercentage(32767));
        }

        [Fact]
        public void NoDevicesAreListedWhenDevicesAreNotAllowed()
        {
            // With true passed, both queries are expected to return empty lists; the wrapper is
            // disposed when the block ends.
            using (var wrapper = new CAudioDeviceWrapper(true))
            {
                Assert.Empty(wrapper.GetAudioDevices());
                Assert.Empty(wrapper.GetAvailableAudioDevices());
            }
        }

        [Fact]
        public void StoppedMicrophoneListensAgainWhenStarted()
        {
            // Stopping sets Canceled and starting clears it again; the final stop leaves the
            // device stopped when the test ends.
            var device = new MasterAudioDevice(0);
            device.StopVolumeListening();
            Assert.True(device.Canceled);
            device.StartVolumeListening();
            Assert.False(device.Canceled);
            device.StopVolumeListening();
        }
    }
}
