/*
 * Shows the ancestor chain of the location given by IdLocation as a row of templated items.
 * Changes reach Redraw two ways: the CLR setter redraws directly, and the dependency-property
 * callback redraws through Global.Action, which covers bindings and SetValue calls that bypass the
 * setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Interaction logic for LocationLabel.xaml
    /// </summary>
    public partial class LocationLabel : UserControl
    {
        public static readonly DependencyProperty IdLocationProperty =
            DependencyProperty.Register("IdLocation", typeof(Guid), typeof(LocationLabel), new UIPropertyMetadata(Guid.Empty, IdLocationChangedCallBack));

        public Guid IdLocation
        {
            get { return (Guid)GetValue(IdLocationProperty); }
            set {
                SetValue(IdLocationProperty, value);
                Redraw();
            }
        }

        public LocationLabel()
        {
            InitializeComponent();

            // DESIGN TIME: do nothing
            if (Global.IsInDesignMode)
                return;

            Redraw();
        }

        private void Redraw()
        {
            // Each redraw rebuilds the row from scratch, so with Guid.Empty the row is simply left
            // empty.
            listWrap.Children.Clear();

            // Every id returned by CacheObject.ListLocationAncestors is loaded from the cache and
            // shown through the resource template keyed "T", in the order the list gives.
            if (IdLocation != Guid.Empty)
                foreach (var item in CacheObject.ListLocationAncestors(IdLocation))
                {
                    ContentPresenter control;
                    var contentControl = new ContentPresenter();
                    contentControl.ContentTemplate = Resources["T"] as DataTemplate;
                    contentControl.Content = CacheObject.LoadLocation(item);

                    control = contentControl;

                    listWrap.Children.Add(control);
                }
        }

        private static void IdLocationChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            Global.Action(delegate
            {
                var control = (LocationLabel)property;
                control.Redraw();
            });
        }
    }

}
