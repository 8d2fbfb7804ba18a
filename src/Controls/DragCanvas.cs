using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace KneeboardBuilder.Controls
{
    /// <summary>
    /// A Canvas whose children the user drags with the left mouse button. Dragging sets
    /// Canvas.Left and Canvas.Top of the child, so bindings on those carry the position on.
    /// </summary>
    public class DragCanvas : Canvas
    {
        private UIElement _dragged;
        private Point _grabOffset;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            _dragged = FindChild(e.OriginalSource as DependencyObject);
            if (_dragged == null)
            {
                return;
            }

            // Where inside the child the mouse took hold of it.
            var mouse = e.GetPosition(this);
            _grabOffset = new Point(mouse.X - GetOffset(GetLeft(_dragged)), mouse.Y - GetOffset(GetTop(_dragged)));
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (_dragged == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var mouse = e.GetPosition(this);
            var left = mouse.X - _grabOffset.X;
            var top = mouse.Y - _grabOffset.Y;

            // Keep the child inside the canvas.
            left = Math.Max(0, Math.Min(left, ActualWidth - _dragged.DesiredSize.Width));
            top = Math.Max(0, Math.Min(top, ActualHeight - _dragged.DesiredSize.Height));

            // Whole units, as the bound positions are ints. SetCurrentValue keeps bindings.
            _dragged.SetCurrentValue(LeftProperty, Math.Round(left));
            _dragged.SetCurrentValue(TopProperty, Math.Round(top));
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (_dragged != null)
            {
                _dragged = null;
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The direct child of this canvas that holds the element, or null.
        /// </summary>
        private UIElement FindChild(DependencyObject element)
        {
            while (element != null)
            {
                var parent = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
                if (parent == this)
                {
                    return element as UIElement;
                }
                element = parent;
            }
            return null;
        }

        //Canvas.Left/Top are NaN when unset
        private static double GetOffset(double value)
        {
            return double.IsNaN(value) ? 0 : value;
        }
    }
}
