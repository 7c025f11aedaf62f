using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Docu_Generator.Controls
{
    /// <summary>
    /// A scroll viewer whose content is dragged with the mouse: MouseDown starts the drag, the
    /// content follows the pointer until the button is released.
    /// </summary>
    public class SlidingScrollViewer : ScrollViewer
    {
        private Point start;

        private double startOffset;

        public new void MouseDown(MouseButtonEventArgs e)
        {
            this.start = e.GetPosition(this);
            this.startOffset = this.VerticalOffset;
            this.CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.ScrollToVerticalOffset(this.startOffset - (e.GetPosition(this).Y - this.start.Y));
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            base.OnMouseUp(e);
        }
    }
}
