using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dornebex.Noah.Portable.Tools.Behavior
{
	/// <summary>
	/// Zoom and pan of what the panel it is attached to (through ZoomAndPanBehaviorProperty) shows:
	/// its first child, the content. The mouse wheel zooms about the pointer, a drag with the left
	/// button that no child handled pans, Reset fits the content in the panel.
	/// </summary>
	public class ZoomAndPanBehavior
	{
		public static readonly DependencyProperty ZoomAndPanBehaviorProperty =
			DependencyProperty.RegisterAttached("ZoomAndPanBehavior", typeof(ZoomAndPanBehavior), typeof(ZoomAndPanBehavior),
				new PropertyMetadata(null, (d, e) =>
				{
					(e.OldValue as ZoomAndPanBehavior)?.Detach();
					(e.NewValue as ZoomAndPanBehavior)?.Attach((Panel)d);
				}));

		public static ZoomAndPanBehavior GetZoomAndPanBehavior(DependencyObject element)
		{
			return (ZoomAndPanBehavior)element.GetValue(ZoomAndPanBehaviorProperty);
		}

		public static void SetZoomAndPanBehavior(DependencyObject element, ZoomAndPanBehavior value)
		{
			element.SetValue(ZoomAndPanBehaviorProperty, value);
		}

		readonly MatrixTransform transform = new MatrixTransform();
		Panel element;
		Point? dragFrom;

		/// <summary>
		/// The content, which takes the transform.
		/// </summary>
		FrameworkElement Content
		{
			get
			{
				var content = element?.Children.OfType<FrameworkElement>().FirstOrDefault();
				if (content != null && content.RenderTransform != transform)
					content.RenderTransform = transform;
				return content;
			}
		}

		/// <summary>
		/// The content whole and centred in the panel (a 4000 × 3000 photo in an 800 × 500 canvas is
		/// shown at 1/6, 666 × 500, 67 pixels from the left).
		/// </summary>
		public void Reset()
		{
			var content = Content;
			var width = double.IsNaN(content?.Width ?? double.NaN) ? content?.ActualWidth ?? 0 : content.Width;
			var height = double.IsNaN(content?.Height ?? double.NaN) ? content?.ActualHeight ?? 0 : content.Height;
			if (width <= 0 || height <= 0 || element.ActualWidth <= 0 || element.ActualHeight <= 0)
			{
				transform.Matrix = Matrix.Identity;
				return;
			}
			var scale = Math.Min(element.ActualWidth / width, element.ActualHeight / height);
			var matrix = Matrix.Identity;
			matrix.Scale(scale, scale);
			matrix.Translate((element.ActualWidth - width * scale) / 2, (element.ActualHeight - height * scale) / 2);
			transform.Matrix = matrix;
		}

		/// <summary>
		/// Zooms about the panel's centre (a factor over 1 enlarges).
		/// </summary>
		public void Zoom(double factor)
		{
			if (Content == null)
				return;
			var matrix = transform.Matrix;
			matrix.ScaleAt(factor, factor, element.ActualWidth / 2, element.ActualHeight / 2);
			transform.Matrix = matrix;
		}

		void Attach(Panel target)
		{
			element = target;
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
			if (Content != null)
				Content.RenderTransform = Transform.Identity;
			element = null;
		}

		void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (Content == null)
				return;
			var at = e.GetPosition(element);
			var factor = e.Delta > 0 ? 1.1 : 1 / 1.1;
			var matrix = transform.Matrix;
			matrix.ScaleAt(factor, factor, at.X, at.Y);
			transform.Matrix = matrix;
			e.Handled = true;
		}

		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			dragFrom = e.GetPosition(element);
			element.Focus();
			element.CaptureMouse();
		}

		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (dragFrom is Point from && Content != null)
			{
				var to = e.GetPosition(element);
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
