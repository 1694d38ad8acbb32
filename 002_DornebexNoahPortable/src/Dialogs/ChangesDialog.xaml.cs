using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// The changes of a commit (a save that an offline work keeps), shown as soon as it is made; a
    /// commit that no work keeps (-1) has none to show.
    /// </summary>
    public partial class ChangesDialog : NoahWindow
    {
        public ChangesDialog(long idCommit)
        {
            InitializeComponent();
            var changes = idCommit == -1 ? null : CharacterizationOfflineDatabase.LoadCommit(idCommit);
            if (changes?.Count > 0)
            {
                ctrList.ItemsSource = changes;
                Show();
            }
        }
    }
}
