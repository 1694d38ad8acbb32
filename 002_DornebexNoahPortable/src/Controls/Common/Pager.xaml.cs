/*
 * Provides first, previous, next and last page buttons plus an editable page box for two bindable
 * values, CurrentPage and TotalPages, both defaulting to 1 and two-way by default. Each change to
 * either goes through a property callback that clamps CurrentPage into 1..TotalPages and refreshes
 * the text and button states; page changes also raise CurrentPageChanged. Configure derives both
 * values from a RequestPage and an item count, while the buttons and the text box only assign
 * CurrentPage and rely on that clamping.
 */
using System;
using System.Globalization ;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Interaction logic for Pager.xaml
    /// </summary>
    public partial class Pager : UserControl
    {
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(Pager), new FrameworkPropertyMetadata(1, CurrentPageChangedCallBack) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty TotalPagesProperty =
            DependencyProperty.Register("TotalPages", typeof(int), typeof(Pager), new FrameworkPropertyMetadata(1, TotalPagesChangedCallBack) { BindsTwoWayByDefault = true });

        public int TotalPages
        {
            get { return (int)GetValue(TotalPagesProperty); }
            set
            {
                // Skipping equal values means no callback runs when nothing changes; CurrentPage's
                // setter follows the same rule.
                if (TotalPages != value)
                    SetValue(TotalPagesProperty, value);
            }
        }

        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set
            {
                if (CurrentPage != value)
                    SetValue(CurrentPageProperty, value);
            }
        }

        public event CurrentPageChangedEventHandler CurrentPageChanged;
       
        public Pager()
        {
            InitializeComponent();

            // DESIGN TIME: do nothing
            if (Global.IsInDesignMode)
                return;

            TotalPages = 1;
            CurrentPage = 1;
        }

        private static void TotalPagesChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pager = d as Pager;

            if (pager != null)
            {
                pager.UpdateCurrentPage();
                pager.UpdateButtons();
            }
        }

        private static void CurrentPageChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pager = d as Pager;

            if (pager != null)
            {
                // Clamps, e.g. 9 with 5 pages becomes 5; that assignment re-enters this callback
                // with 5 before the outer call continues, so the display update and
                // CurrentPageChanged run for page 5 in both calls.
                pager.CurrentPage = Math.Max(1, Math.Min((int)e.NewValue, pager.TotalPages));

                pager.UpdateCurrentPage();
                pager.UpdateButtons();

                pager.OnCurrentPageChanged(pager.CurrentPage);
            }
        }

        private void UpdateCurrentPage()
        {
            // A TotalPages of 0 still yields page 1, since the outer Max is applied after the
            // inner Min.
            CurrentPage = Math.Max(1, Math.Min(CurrentPage, TotalPages));

            txtCurrentPage.Text = CurrentPage.ToString("#,##0");
            lblTotalPages.Text = "/ " + TotalPages.ToString("#,##0");
        }

        private void UpdateButtons()
        {
            btnFirstPage.IsEnabled = CurrentPage > 1;
            btnPreviousPage.IsEnabled = CurrentPage > 1;
            btnNextPage.IsEnabled = CurrentPage < TotalPages;
            btnLastPage.IsEnabled = CurrentPage < TotalPages;
            // Typing is blocked only when there is exactly one page.
            txtCurrentPage.IsReadOnly = TotalPages == 1;
        }

        private void txtCurrentPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                int value;
                // NumberStyles.Integer accepts surrounding whitespace and a leading sign but no
                // group separators; an out-of-range number is clamped rather than rejected, while
                // unparsable text is replaced by the current page.
                if (Int32.TryParse(txtCurrentPage.Text, NumberStyles.Integer, CultureInfo.CurrentUICulture, out value))
                {
                    CurrentPage = value;
                    txtCurrentPage.SelectAll();
                }
                else
                    RestoreCurrentPage();
            }

            if (e.Key == Key.Escape)
            {
                e.Handled = true;

                RestoreCurrentPage();
            }
        }

        private void txtCurrentPage_LostFocus(object sender, RoutedEventArgs e)
        {
            int value;

            // Leaving the box commits the typed value the same way Return does, without selecting
            // the text.
            if (Int32.TryParse(txtCurrentPage.Text, NumberStyles.Integer, CultureInfo.CurrentUICulture, out value))
                CurrentPage = value;
            else
                RestoreCurrentPage();
        }

        private void RestoreCurrentPage()
        {
            txtCurrentPage.Text = CurrentPage.ToString("#,##0");
            txtCurrentPage.SelectAll();
        }

        protected virtual void OnCurrentPageChanged(int currentPage)
        {
            if (CurrentPageChanged != null)
                CurrentPageChanged(this, new CurrentPageChangedEventArgs(currentPage));
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage = 1;
        }

        private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            // Stepping below 1 or above TotalPages is undone by the clamping callback.
            CurrentPage--;
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage++;
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage = TotalPages;
        }

        internal void Configure(RequestPage requestPage, int totalItems)
        {
            // Rounds up so a partial last page counts, e.g. 45 items at 10 per page gives 5 pages.
            TotalPages = (int)Math.Ceiling((double)totalItems / requestPage.ItemsPerPage);
            CurrentPage = requestPage.Page;

            UpdateCurrentPage();
            UpdateButtons();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor's assignments of 1 equal the defaults and so trigger no callback;
            // this call is what fills the page box and button states on first display.
            UpdateCurrentPage();
            UpdateButtons();
        }
    }

    /// <summary>
    /// Carries the already clamped page number that CurrentPageChanged reports.
    /// </summary>
    public class CurrentPageChangedEventArgs : EventArgs
    {
        public int CurrentPage { get; set; }

        public CurrentPageChangedEventArgs(int currentPage)
        {
            CurrentPage = currentPage;
        }
    }

}
