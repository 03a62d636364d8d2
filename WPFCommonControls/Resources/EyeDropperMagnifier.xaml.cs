using System.Windows;
using System.Windows.Controls;

namespace WPFCommonControls.Resources
{
    /// <summary> Represents a magnifier tool for the EyeDropper. </summary>
    public partial class EyeDropperMagnifier : UserControl
    {
        #region Constructor(s)

        /// <summary> Initializes a new instance of the <see cref="EyeDropperMagnifier"/> class. </summary>
        public EyeDropperMagnifier()
        {
            // Builds the named image and text blocks from the XAML; their fields stay null until
            // this runs.
            InitializeComponent();
        }

        #endregion

        #region Methods
        #endregion
    }
}
