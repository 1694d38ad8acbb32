using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Dornebex.Noah.Lib.Tools;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    /// <summary>
    /// A mark on a photo, in the photo's pixels: a path through its points, an arrow from its first
    /// point to its last, a box with those two corners, or a free region closed by its points.
    /// </summary>
    public class ImageAnotation
    {
        public DialogViewModel.ViewerTools Tool { get; set; }
        public List<Point> Points { get; set; } = new List<Point>();
        public string Color { get; set; }
        public double Thickness { get; set; }
    }

    /// <summary>
    /// The marks of a photo of Width × Height pixels (what is kept, as JSON, with the photo).
    /// CurrentAnotations are those drawn since the last commit of the editor, which adds them here.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ImageAnotations : BaseModel
    {
        private List<ImageAnotation> items = new List<ImageAnotation>();

        [JsonProperty]
        public double Width { get; set; }

        [JsonProperty]
        public double Height { get; set; }

        [JsonProperty]
        public List<ImageAnotation> Items
        {
            get { return items; }
            set
            {
                items = value ?? new List<ImageAnotation>();
                RaisePropertyChanged();
            }
        }

        public ImageAnotations CurrentAnotations { get; set; }
    }

    /// <summary>
    /// Shows GizmoTemplate at each point of an arrow or a box; a drag of one moves its point.
    /// </summary>
    public class AnotationPointEditor
    {
        public DataTemplate GizmoTemplate { get; set; }

        private Point? dragFrom;

        /// <summary>
        /// Puts the gizmos on layer, at scale (the layer's size on screen per pixel) undone so
        /// they keep their size; changed runs at each move.
        /// </summary>
        internal void Show(Canvas layer, ImageAnotation mark, double scale, Action changed)
        {
            if (GizmoTemplate == null || mark.Tool == DialogViewModel.ViewerTools.DrawPath || mark.Tool == DialogViewModel.ViewerTools.DrawFreeRegion)
                return;
            for (int i = 0; i < mark.Points.Count; i++)
            {
                var index = i;
                var gizmo = new ContentPresenter { ContentTemplate = GizmoTemplate, RenderTransform = new ScaleTransform(1 / scale, 1 / scale), Cursor = Cursors.SizeAll };
                Canvas.SetLeft(gizmo, mark.Points[i].X);
                Canvas.SetTop(gizmo, mark.Points[i].Y);
                gizmo.MouseLeftButtonDown += (s, e) =>
                {
                    dragFrom = e.GetPosition(layer);
                    gizmo.CaptureMouse();
                    e.Handled = true;
                };
                gizmo.MouseMove += (s, e) =>
                {
                    if (dragFrom != null)
                    {
                        var at = e.GetPosition(layer);
                        mark.Points[index] = at;
                        Canvas.SetLeft(gizmo, at.X);
                        Canvas.SetTop(gizmo, at.Y);
                        changed();
                        e.Handled = true;
                    }
                };
                gizmo.MouseLeftButtonUp += (s, e) =>
                {
                    dragFrom = null;
                    gizmo.ReleaseMouseCapture();
                    e.Handled = true;
                };
                layer.Children.Add(gizmo);
            }
        }
    }

    /// <summary>
    /// Draws marks on the photo it lies over, sized to the photo's pixels. Anotations are the
    /// photo's marks; those drawn with Tool (a press and drag of the left button) go to
    /// CurrentAnotations until Commit. With the hand, clicks pass through (to pan). The mark just
    /// drawn (CurrentEditor) shows AnotationPointEditor's gizmos; Delete or Ctrl+Z takes back the
    /// last mark not committed.
    /// </summary>
    public class ImageAnotationsEditor : UserControlBase
    {
        public static readonly DependencyProperty AnotationsProperty =
            DependencyProperty.Register("Anotations", typeof(ImageAnotations), typeof(ImageAnotationsEditor),
                new PropertyMetadata(null, (d, e) => ((ImageAnotationsEditor)d).OnAnotationsChanged(e.OldValue as ImageAnotations)));

        public static readonly DependencyProperty ToolProperty =
            DependencyProperty.Register("Tool", typeof(DialogViewModel.ViewerTools), typeof(ImageAnotationsEditor),
                new PropertyMetadata(DialogViewModel.ViewerTools.Hand, (d, e) => ((ImageAnotationsEditor)d).EndEdit()));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(string), typeof(ImageAnotationsEditor), new PropertyMetadata("Red"));

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(double), typeof(ImageAnotationsEditor), new PropertyMetadata(3d));

        private readonly Canvas anotationsLayer = new Canvas();
        private readonly Canvas currentLayer = new Canvas();
        private bool drawing;

        public ImageAnotationsEditor()
        {
            var grid = new Grid { Background = Brushes.Transparent };
            grid.Children.Add(anotationsLayer);
            grid.Children.Add(currentLayer);
            Content = grid;
        }

        public event EventHandler OnCurrentAnotationsChanged;

        public ImageAnotations Anotations
        {
            get { return (ImageAnotations)GetValue(AnotationsProperty); }
            set { SetValue(AnotationsProperty, value); }
        }

        public DialogViewModel.ViewerTools Tool
        {
            get { return (DialogViewModel.ViewerTools)GetValue(ToolProperty); }
            set { SetValue(ToolProperty, value); }
        }

        /// <summary>
        /// A colour's name ("Red") or code ("#FF0000").
        /// </summary>
        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// The line's width as seen on screen at the zoom when it is drawn.
        /// </summary>
        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public ImageAnotations CurrentAnotations { get; private set; }

        public ImageAnotation CurrentEditor { get; private set; }

        public AnotationPointEditor AnotationPointEditor { get; } = new AnotationPointEditor();

        /// <summary>
        /// The marks drawn since the last commit join the photo's.
        /// </summary>
        public void Commit()
        {
            EndEdit();
            if (Anotations != null && CurrentAnotations?.Items.Count > 0)
            {
                Anotations.Items = Anotations.Items.Concat(CurrentAnotations.Items).ToList();
                CurrentAnotations.Items.Clear();
                Draw();
            }
        }

        public void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete || (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)) && CurrentAnotations?.Items.Count > 0)
            {
                EndEdit();
                CurrentAnotations.Items.RemoveAt(CurrentAnotations.Items.Count - 1);
                Draw();
                e.Handled = true;
            }
        }

        private void OnAnotationsChanged(ImageAnotations old)
        {
            if (old != null)
                old.PropertyChanged -= Anotations_PropertyChanged;
            if (Anotations != null)
                Anotations.PropertyChanged += Anotations_PropertyChanged;
            CurrentEditor = null;
            CurrentAnotations = Anotations == null ? null : new ImageAnotations { Width = Anotations.Width, Height = Anotations.Height };
            OnCurrentAnotationsChanged?.Invoke(this, EventArgs.Empty);
            Draw();
        }

        private void Anotations_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImageAnotations.Items))
                Draw();
        }

        private void EndEdit()
        {
            if (CurrentEditor != null)
            {
                CurrentEditor = null;
                Draw();
            }
        }

        /// <summary>
        /// The size on screen of one of the photo's pixels.
        /// </summary>
        private double ScreenScale()
        {
            var window = Window.GetWindow(this);
            if (window == null)
                return 1;
            var transform = TransformToAncestor(window);
            var scale = (transform.Transform(new Point(1, 0)) - transform.Transform(new Point(0, 0))).Length;
            return scale > 0 ? scale : 1;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Tool == DialogViewModel.ViewerTools.Hand || CurrentAnotations == null)
                return;
            var at = e.GetPosition(this);
            CurrentEditor = new ImageAnotation { Tool = Tool, Color = Color, Thickness = Thickness / ScreenScale() };
            CurrentEditor.Points.Add(at);
            CurrentEditor.Points.Add(at);
            CurrentAnotations.Items.Add(CurrentEditor);
            drawing = true;
            CaptureMouse();
            Draw();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!drawing)
                return;
            var at = e.GetPosition(this);
            if (CurrentEditor.Tool == DialogViewModel.ViewerTools.DrawPath || CurrentEditor.Tool == DialogViewModel.ViewerTools.DrawFreeRegion)
                CurrentEditor.Points.Add(at);
            else
                CurrentEditor.Points[CurrentEditor.Points.Count - 1] = at;
            Redraw(CurrentEditor);
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!drawing)
                return;
            drawing = false;
            ReleaseMouseCapture();
            Draw();
            e.Handled = true;
        }

        private void Draw()
        {
            Draw(anotationsLayer, Anotations);
            Draw(currentLayer, CurrentAnotations);
            if (CurrentEditor != null && !drawing)
                AnotationPointEditor.Show(currentLayer, CurrentEditor, ScreenScale(), () => Redraw(CurrentEditor));
        }

        private static void Draw(Canvas layer, ImageAnotations anotations)
        {
            layer.Children.Clear();
            foreach (var mark in anotations?.Items ?? new List<ImageAnotation>())
                layer.Children.Add(Shape(mark));
        }

        private void Redraw(ImageAnotation mark)
        {
            var path = currentLayer.Children.OfType<Path>().FirstOrDefault(x => x.Tag == mark);
            if (path != null)
                path.Data = Geometry(mark);
        }

        private static Path Shape(ImageAnotation mark)
        {
            var brush = new BrushConverter().ConvertFromString(mark.Color ?? "Red") as SolidColorBrush;
            var isRegion = mark.Tool == DialogViewModel.ViewerTools.DrawBoxRegion || mark.Tool == DialogViewModel.ViewerTools.DrawFreeRegion;
            return new Path
            {
                Tag = mark,
                Data = Geometry(mark),
                Stroke = brush,
                StrokeThickness = mark.Thickness,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Fill = isRegion ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x40, brush.Color.R, brush.Color.G, brush.Color.B)) : null,
                IsHitTestVisible = false
            };
        }

        private static Geometry Geometry(ImageAnotation mark)
        {
            var first = mark.Points[0];
            var last = mark.Points[mark.Points.Count - 1];
            switch (mark.Tool)
            {
                case DialogViewModel.ViewerTools.DrawBoxRegion:
                    return new RectangleGeometry(new Rect(first, last));
                case DialogViewModel.ViewerTools.DrawArrow:
                    // The head: two strokes back from the tip, at 30° either side of the shaft, a
                    // fifth of its length long (at least four line widths).
                    var back = first - last;
                    var length = Math.Max(back.Length / 5, mark.Thickness * 4);
                    if (back.Length > 0)
                        back.Normalize();
                    var left = new RotateTransform(30).Transform((Point)(back * length));
                    var right = new RotateTransform(-30).Transform((Point)(back * length));
                    return new PathGeometry(new[]
                    {
                        new PathFigure(first, new[] { new LineSegment(last, true) }, false),
                        new PathFigure(last + (Vector)left, new PathSegment[] { new LineSegment(last, true), new LineSegment(last + (Vector)right, true) }, false)
                    });
                default:
                    return new PathGeometry(new[]
                    {
                        new PathFigure(first, new[] { new PolyLineSegment(mark.Points.Skip(1), true) }, mark.Tool == DialogViewModel.ViewerTools.DrawFreeRegion)
                    });
            }
        }
    }
}
