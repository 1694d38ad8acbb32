/*
 * Gives each derived window a brief topmost state when it loads so it comes to the front, and
 * hands activation back to its owner when it closes.
 */
using System.Windows;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Base class for all the windows with topmost effect
    /// </summary>
    public class NoahWindow : Window
    {
        public NoahWindow()
        {
            // Both handlers unsubscribe themselves on their first run, so each runs once per
            // window.
            this.Loaded += this.NoahWindow_Loaded;
            this.Closed += this.NoahWindow_Closed;
        }

        private void NoahWindow_Closed(object sender, System.EventArgs e)
        {
            this.Closed -= this.NoahWindow_Closed;
            if (this.Owner != null)
            {
                this.Owner.Activate();
                if (this.OwnedWindows != null)
                {
                    // After the owner, the first window owned by this one (other than itself) is
                    // activated, so it ends up on top.
                    for (int i = 0; i < this.OwnedWindows.Count; i++)
                    {
                        if (this.OwnedWindows[i] != this)
                        {
                            this.OwnedWindows[i].Activate();
                            break;
                        }
                    }
                }
            }
        }

        private void NoahWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.NoahWindow_Loaded;
            // A window already set Topmost keeps that state; any other becomes topmost now, and a
            // job queued through Global.JobSchedule.AddDispatcher later clears the flag and
            // activates it again.
            if (!this.Topmost)
            {
                this.Topmost = true;
                Global.JobSchedule.AddDispatcher(100, () =>
                {
                    this.Topmost = false;
                    this.Activate();
                });
            }
            this.Activate();
        }
    }
}
