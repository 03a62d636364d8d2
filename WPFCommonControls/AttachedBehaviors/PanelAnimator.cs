/*
 * After every layout pass, each child of the attached Panel slides from its previous to its new
 * position: AnimateVisual runs for all children, and then the resize flag is cleared.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFCommonControls.AttachedBehaviors
{
    public class PanelAnimator : AnimatorBase<Panel>
    {
        protected override void AttachedElementLayoutUpdated( object sender, EventArgs e )
        {
            for (var i = 0; i < AttachedElement.Children.Count; i++)
            {
                var child = (UIElement)AttachedElement.Children[i];
                AnimateVisual(child);
            }
            base.AttachedElementLayoutUpdated(sender, e);
        }
    }
}
