/*
 * Shows one accession's events in a filterable list. Load clears the control, fetches the events
 * through Global.CallAPI, reports progress in lblLoading and assigns the result to the Events
 * dependency property, whose change callback rebinds ctrList. ApplyFilter then replaces that
 * binding with the events whose code, details or event type name contain the filter text, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    /// <summary>
    /// Lógica de interacción para AccessionEvents.xaml
    /// </summary>
    public partial class AccessionEvents : UserControl
    {
        public static readonly DependencyProperty EventsProperty =
            DependencyProperty.Register(
                    "Events",
                    typeof(IList<AccessionEvent>),
                    typeof(AccessionEvents),
                    new UIPropertyMetadata(null, EventsChangedCallBack));

        public IList<AccessionEvent> Events
        {
            get { return GetValue(EventsProperty) as IList<AccessionEvent>; }
            set { SetValue(EventsProperty, value); }
        }

        public AccessionEvents()
        {
            InitializeComponent();
            if (Global.IsInDesignMode)
                return;
            Redraw();
        }

        private void Redraw()
        {
            ctrList.ItemsSource = null;
            ctrList.ItemsSource = Events;            
        }

        #region Methods

        /// <summary>
        /// The API call runs directly on the calling thread, while the label, list and property
        /// updates are wrapped in Global.Action; on failure the label shows an error and Events is
        /// still set to the null result.
        /// </summary>
        public void Load(Guid idAccession)
        {
            Clear();

            bool error = false;
            AccessionEvent[] finalList = null;

            Global.Action(() =>
            {
                lblLoading.Visibility = Visibility.Visible;
                lblLoading.Text = "Loading events... ";
            });

            try
            {
                finalList = Global.CallAPI(x => x.GetAccessionEvents(idAccession, null), true);
            }
            catch
            {
                error = true;
                Global.Action(() =>
                {
                    lblLoading.Text = "Loading events ¡ERROR!";
                });
            }

            Global.Action(() =>
            {
                Events = finalList;
                if (!error)
                {
                    // A null result and an empty array are both treated as no results, and the
                    // list stays collapsed.
                    if ((finalList?.Length ?? 0) == 0)
                    {
                        lblLoading.Text = "No results";
                        ApplyFilter();
                        ctrList.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lblLoading.Text = "Loading finished";
                        ApplyFilter();
                        // The finished text stays until a job scheduled with a delay value of 1000
                        // hides the label.
                        Global.JobSchedule.AddDispatcher(1000, () =>
                        {
                            lblLoading.Visibility = Visibility.Collapsed;
                        });
                        ctrList.Visibility = Visibility.Visible;
                    }
                }
            });
        }

        /// <summary>
        /// If Events held a list, setting it to null fires the change callback, which clears
        /// ctrList.
        /// </summary>
        public void Clear()
        {
            Global.Action(() =>
            {
                lblLoading.Visibility = Visibility.Collapsed;
                ctrList.Visibility = Visibility.Collapsed;
                txtFilter.Text = string.Empty;
                Events = null;
            });
        }

        private static void EventsChangedCallBack(DependencyObject property,
            DependencyPropertyChangedEventArgs args)
        {
            var ctr = (AccessionEvents)property;
            // Runs Redraw on the control's dispatcher thread and waits for it.
            ctr.Dispatcher.Invoke(() =>
            {
                ctr.Redraw();
            });
        }

        #endregion

        #region events

        private void txtFilter_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return applies the filter, and the key is then marked handled.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ApplyFilter();
            }
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Reads Events each time, so filtering always starts from the full loaded list; the
        /// caption shows a count only for non-blank filter text, e.g. three matches gives "Filter
        /// (3)".
        /// </summary>
        public void ApplyFilter()
        {
            var eventList = Events;
            btnFilter.Content = "Filter";
            if (eventList == null)
            {
                ctrList.ItemsSource = null;
            }
            else
            {
                // ToArray enumerates the lazy Filter result here, which is also when the button's
                // font weight gets set.
                var filteredList = Filter(eventList, txtFilter.Text.Trim())
                        .Select(x => x).ToArray();
                ctrList.ItemsSource = filteredList;
                if (!string.IsNullOrEmpty(txtFilter.Text.Trim()))
                {
                    btnFilter.Content = $"Filter ({filteredList.Length})";
                }
            }
        }

        /// <summary>
        /// As an iterator, its body runs only when the result is enumerated; an empty filter yields
        /// every item and sets the weight Normal, any other text sets it Bold.
        /// </summary>
        private IEnumerable<AccessionEvent> Filter(IList<AccessionEvent> list, string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                btnFilter.FontWeight = FontWeights.Normal;
                foreach (var item in list)
                {
                    yield return item;
                }
            }
            else
            {
                btnFilter.FontWeight = FontWeights.Bold;
                foreach (var item in list)
                {
                    // Fields are checked in order Code, Details, EventTypeName, so each item is
                    // yielded at most once; a null Code or Details makes the comparison false and
                    // moves on.
                    if (item.Code?.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        yield return item;
                    }
                    else if (item.Details?.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        yield return item;
                    }
                    else if (item.EventTypeName.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        yield return item;
                    }
                }
            }
        }

        #endregion

    }
}
