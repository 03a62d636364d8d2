// Stand-ins for the engine's WPF windows and their view models, which belong to the larger program and
// cannot be had: plain windows with the members part 001 calls, holding the state it sets and reads.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CaptureDotNet
{
    public class ProfileGroupViewModel
    {
        public string GroupId { get; set; }
    }

    public class OneClickViewModel
    {
        public bool UiEnabled { get; set; } = true;
        public ObservableCollection<ProfileGroupViewModel> ProfileGroups { get; } = new ObservableCollection<ProfileGroupViewModel>();
        public ProfileGroupViewModel SelectedProfileGroup { get; set; }
    }

    /// <summary>The one-click capture window.</summary>
    public class OneClickWindow : Window
    {
        public OneClickViewModel ViewModel { get; } = new OneClickViewModel();
        public bool EnableAutoCollapse { get; set; }

        public void HideWindow()
        {
            Hide();
        }
    }
}

namespace CaptureDotNet.Tutorial
{
    /// <summary>The tutorial's instruction dialog: OK confirms it, Cancel (or Escape) does not.</summary>
    public class InstructionPage : Window
    {
        public InstructionPage()
        {
            var ok = new Button { Content = "OK", IsDefault = true };
            ok.Click += (sender, e) => DialogResult = true;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true });
            Content = buttons;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}

namespace CaptureDotNet.RecorderUI
{
    public delegate void RecordingAreaResizedHandler(System.Drawing.Rectangle area, int monitor);

    /// <summary>The recorder's window: the engine drives its state and reads the user's choices back.</summary>
    public class RecordingUI : Window
    {
        public RecordingUI(string languageCode, bool videoFeatureAvailable)
        {
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(languageCode);
            IsVideoMode = videoFeatureAvailable;
            LocationChanged += (sender, e) => RaiseRecordingAreaResized();
            SizeChanged += (sender, e) => RaiseRecordingAreaResized();
        }

        private void RaiseRecordingAreaResized()
        {
            RecordingAreaResized?.Invoke(new System.Drawing.Rectangle((int)Left, (int)Top, (int)ActualWidth, (int)ActualHeight), 0);
        }

        /// <summary>Raised when the user moves or resizes the window: its bounds, on monitor 0.</summary>
        public event RecordingAreaResizedHandler RecordingAreaResized;

        public int VideoDuration { get; set; }
        public int SelectedAudioDeviceId { get; set; }
        public string SelectedAudioDeviceName { get; set; } = "";
        public bool Muted { get; set; }
        public bool MuteSystemAudio { get; set; }
        public bool IsVideoMode { get; private set; }

        // The engine's recorder states and level readings: this stand-in shows none of them.
        public void PrepareNewCapture(bool videoOnlyMode, bool disableVisualEffects) { }
        public void SetAudioVolume(int volume) { }
        public void RecorderInitialized() { }
        public void RecorderStopped() { }
        public void RecorderPaused() { }
        public void RecorderCapture() { }
        public void RecorderCountdownBegin() { }
        public void RecorderReset() { }
        public void ShowFinalizeMessage() { }
        public void DisableButtonsCancelRestartDialog() { }
        public void UpdateDesktopImage() { }

        public bool ConfirmCancelRecording(bool showRestartButton)
        {
            return MessageBox.Show(this, "Cancel this recording?", Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}
