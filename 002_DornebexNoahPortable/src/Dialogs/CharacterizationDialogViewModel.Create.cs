using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Dornebex.Noah.Portable.Dialogs {

    public partial class CharacterizationDialogViewModel {

        /// <summary>
        /// The gateway that the characterization file came from, kept for the editor's later
        /// calls to it.
        /// </summary>
        private NoahWebService.Service service;

        /// <summary>
        /// The editor of a characterization file: the work as Serialize writes it (workData), with
        /// its rows by index when given, read on the UI thread, for a window owned by owner. A
        /// cancel of cancellation before it is read gives no editor.
        /// </summary>
        public static async Task<CharacterizationDialogViewModel> Create(Window owner, bool showButtonWorkOffline, string workData, NoahWebService.Service service, CancellationTokenSource cancellation, Dictionary<int, string> items) {
            CharacterizationDialogViewModel viewModel = null;
            await Global.ActionAsync(() => {
                if (!cancellation.IsCancellationRequested) {
                    viewModel = Deserialize(workData, items);
                }
            });
            if (viewModel != null) {
                viewModel.ParentWindow = owner;
                viewModel.ShowButtonWorkOffline = showButtonWorkOffline;
                viewModel.service = service;
                // The trials screen adds its columns to the list.
                viewModel.CustomColumns = viewModel.CustomColumns ?? new List<CharacterizationDialogCustomColumn>();
            }
            return viewModel;
        }
    }
}
