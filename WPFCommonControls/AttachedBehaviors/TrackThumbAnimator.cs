/*
 * Slides a Track's Thumb to its new position after each layout pass. With no Track or Thumb yet,
 * the handler returns before the base handler, so the resize flag stays set.
 */
using System;
using System.Windows.Controls.Primitives;

namespace WPFCommonControls.AttachedBehaviors
{
    using System.Windows.Controls;

    public class TrackThumbAnimator : AnimatorBase<Track>
    {
        protected override void AttachedElementLayoutUpdated(object sender, EventArgs e)
        {
            if (AttachedElement == null)
                return;

            var thumb = AttachedElement.Thumb;
            if (thumb == null)
                return;

            AnimateVisual(thumb);
            base.AttachedElementLayoutUpdated(sender, e);
        }
    }
}
