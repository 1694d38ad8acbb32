/*
 * Shows connection-status icons driven by two shared TestInternetConnection monitors on Global,
 * one for the Noah service and one for DNS. Loading subscribes to both and calls each handler once
 * with null args to draw the current state; unloading unsubscribes so the shared monitors stop
 * calling into a removed control. Each handler passes only ConnectionAvailable or Millis changes
 * on to a redraw method, which does its work through Global.Action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Interaction logic for InternetConnectionIcon.xaml
    /// </summary>
    public partial class InternetConnectionIcon : UserControl
    {
        public InternetConnectionIcon()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DESIGN TIME: do nothing
            if (Global.IsInDesignMode)
                return;

            Global.TestInternetConnectionToNoah.PropertyChanged += TestInternetConnectionNoah_PropertyChanged;
            Global.TestInternetConnectionToDNS.PropertyChanged += TestInternetConnectionDNS_PropertyChanged;

            // Null args pass the handlers' property-name filter, which forces a first redraw
            // without waiting for a change.
            TestInternetConnectionNoah_PropertyChanged(Global.TestInternetConnectionToNoah, null);
            TestInternetConnectionDNS_PropertyChanged(Global.TestInternetConnectionToDNS, null);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

            // DESIGN TIME: do nothing
            if (Global.IsInDesignMode)
                return;

            Global.TestInternetConnectionToNoah.PropertyChanged -= TestInternetConnectionNoah_PropertyChanged;
            Global.TestInternetConnectionToDNS.PropertyChanged -= TestInternetConnectionDNS_PropertyChanged;
        }

        private void TestInternetConnectionNoah_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var test = sender as TestInternetConnection;

            if (test != null)
                if (e == null || e.PropertyName == "ConnectionAvailable" || e.PropertyName == "Millis")
                    RedrawNoah(test);
        }

        private void TestInternetConnectionDNS_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var test = sender as TestInternetConnection;

            if (test != null)
                if (e == null || e.PropertyName == "ConnectionAvailable" || e.PropertyName == "Millis")
                    RedrawDNS(test);
        }

        private void RedrawDNS(TestInternetConnection test)
        {
            Global.Action(delegate
            {
                // A null ConnectionAvailable takes the failure branch but draws the icon at 0.2
                // opacity instead of fully opaque; a Millis of -1 forces the failure branch even
                // when a connection is reported.
                bool? ok = test.ConnectionAvailable;
                var millis = test?.Millis ?? -1;

                if (millis == -1)
                    ok = false;

                if (ok == true)
                {
                    NetKO.Visibility = Visibility.Collapsed;
                }
                else
                {
                    NetKO.Opacity = (ok == null ? 0.2 : 1.0);
                    NetKO.Visibility = Visibility.Visible;
                    NetKO.ToolTip = "No internet connection";
                }
            });
        }

        private void RedrawNoah(TestInternetConnection test)
        {
            Global.Action(delegate{
                bool? ok = test.ConnectionAvailable;
                // Millis is rounded before bucketing and display, e.g. 150.456 becomes 150.46.
                var millis = Math.Round(test?.Millis ?? -1, 2);

                if (millis == -1)
                    ok = false;

                if (ok == true)
                {
                    NoahKO.Visibility = Visibility.Collapsed;

                    // At most one latency icon shows: below 100 ms NoahOk4, 100 to below 200
                    // NoahOk3, 200 to below 300 NoahOk2, 300 up to Int32.MaxValue NoahOk1; so
                    // 150.46 shows NoahOk3, and a value outside that whole range shows none.
                    NoahOk1.Visibility = (millis >= 300 && millis < Int32.MaxValue ? Visibility.Visible : Visibility.Collapsed);
                    NoahOk2.Visibility = (millis >= 200 && millis < 300 ? Visibility.Visible : Visibility.Collapsed);
                    NoahOk3.Visibility = (millis >= 100 && millis < 200 ? Visibility.Visible : Visibility.Collapsed);
                    NoahOk4.Visibility = (millis >= 0 && millis < 100 ? Visibility.Visible : Visibility.Collapsed);

                    // All four icons share one tooltip, so whichever one is visible reads e.g.
                    // "Noah connection: 150.46 ms".
                    NoahOk4.ToolTip = NoahOk3.ToolTip = NoahOk2.ToolTip = NoahOk1.ToolTip = "Noah connection: " + millis.ToString("#,##0.00") + " ms";
                }
                else
                {
                    NoahKO.Opacity = (ok == null ? 0.2 : 1.0);
                    NoahKO.Visibility = Visibility.Visible;
                    NoahKO.ToolTip = "No connection to Noah Service";

                    // Hiding the latency icons keeps an old reading from showing beside the
                    // failure icon.
                    NoahOk1.Visibility = Visibility.Collapsed;
                    NoahOk2.Visibility = Visibility.Collapsed;
                    NoahOk3.Visibility = Visibility.Collapsed;
                    NoahOk4.Visibility = Visibility.Collapsed;
                }

            });
        }

    }
}
