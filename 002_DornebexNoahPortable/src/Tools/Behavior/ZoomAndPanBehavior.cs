using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Dornebex.Noah.Portable.Tools.Behavior
{
	/// <summary>
	/// Zoom and pan of the element it is attached to (through ZoomAndPanBehaviorProperty): the mouse
	/// wheel zooms about the pointer, a drag with the left button pans, Reset undoes both.
	/// </summary>
	public class ZoomAndPanBehavior
	{
		public static readonly DependencyProperty ZoomAndPanBehaviorProperty =
			DependencyProperty.RegisterAttached("ZoomAndPanBehavior", typeof(ZoomAndPanBehavior), typeof(ZoomAndPanBehavior),
				new PropertyMetadata(null, (d, e) =>
				{
					(e.OldValue as ZoomAndPanBehavior)?.Detach();
					(e.NewValue as ZoomAndPanBehavior)?.Attach((UIElement)d);
				}));

		readonly MatrixTransform transform = new MatrixTransform();
		UIElement element;
		Point? dragFrom;

		public void Reset()
		{
			transform.Matrix = Matrix.Identity;
		}

		void Attach(UIElement target)
		{
			element = target;
			element.RenderTransform = transform;
			element.MouseWheel += OnMouseWheel;
			element.MouseLeftButtonDown += OnMouseLeftButtonDown;
			element.MouseMove += OnMouseMove;
			element.MouseLeftButtonUp += OnMouseLeftButtonUp;
		}

		void Detach()
		{
			element.MouseWheel -= OnMouseWheel;
			element.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			element.MouseMove -= OnMouseMove;
			element.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			element.RenderTransform = Transform.Identity;
			element = null;
		}

		/// <summary>
		/// The pointer in the element's untransformed frame, where the transform works.
		/// </summary>
		Point Pointer(MouseEventArgs e)
		{
			return transform.Transform(e.GetPosition(element));
		}

		void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var at = Pointer(e);
			var factor = e.Delta > 0 ? 1.1 : 1 / 1.1;
			var matrix = transform.Matrix;
			matrix.ScaleAt(factor, factor, at.X, at.Y);
			transform.Matrix = matrix;
			e.Handled = true;
		}

		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			dragFrom = Pointer(e);
			element.CaptureMouse();
		}

		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (dragFrom is Point from)
			{
				var to = Pointer(e);
				var matrix = transform.Matrix;
				matrix.Translate(to.X - from.X, to.Y - from.Y);
				transform.Matrix = matrix;
				dragFrom = to;
			}
		}

		void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			dragFrom = null;
			element.ReleaseMouseCapture();
		}
	}
}
