using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows; 
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel : BaseModel
    {

#if SELECTION_LOCALS
        // Out of the build: nothing calls them. They are the steps of LoadCharacterizations taken
        // out of it (they read its locals selecteds, filterIdSpecies and idDataDefinitions through
        // ety), and they need DialogCharacterization, DialogSelectDataDefinitions, idCapturePackage,
        // SelectConceptCharacterizationAsync and a three-argument SelectDataDefinitionsDialog, which
        // exist nowhere. LoadCharacterizations gets its editor from the gateway instead.
        async Task<CharacterizationDialogViewModel> LoadCharacterizationAsync()
        {
            await Global.ActionAsync(delegate
            {
                ety.progress.Title = "Loading characterization...";
                ety.progress.IsIndeterminate = true;
            });
            var concepts = new List<CharacterizationDialogViewModel.CharacterizationConcept>();
            await Global.ActionAsync(delegate
            {
                ety.progress.IsIndeterminate = false;
                // The bar counts one step per selected identifier, so AppendConceptsAsync is
                // expected to advance Value up to selecteds.Count.
                ety.progress.Maximum = selecteds.Count;
                ety.progress.Value = 0;
            });

            await ety.AppendConceptsAsync(concepts, selecteds, filterIdSpecies, false);
            var characterizationDialogContext = default(CharacterizationDialogViewModel);
            // The dialog context is built on the UI thread, and the method returns it only after
            // that delegate has finished.
            await Global.ActionAsync(delegate
            {
                characterizationDialogContext = ety.DialogCharacterization(concepts);
            });
            return characterizationDialogContext;
        }

        async Task SelectDataDefinitionsAsync()
        {
            var selectDataDefinitionsDialogContext = default(SelectDataDefinitionsDialogViewModel);
            await Global.ActionAsync(delegate
            {
                ety.progress.Title = "Counting characterization...";
                ety.progress.IsIndeterminate = true;
                selectDataDefinitionsDialogContext = ety.DialogSelectDataDefinitions();
            });
            var dialog = new SelectDataDefinitionsDialog(
                ety.idCapturePackage,
                selectDataDefinitionsDialogContext,
                new SelectDataDefinitionsDialogViewModel.GlobalsArgs
                {
                    searchConceptCharacterizationAsync = (idPackage, search, progress) => Task.Run(
                        () => ety.SelectConceptCharacterizationAsync(search, progress, true)
                    )
                }
            );
            var closed = new TaskCompletionSource<bool>();
            dialog.Closing += delegate
            {
                // A null dialog result counts as cancelled, leaving idDataDefinitions unchanged,
                // but the default definitions are cleared either way.
                if (dialog.MyDialogResult.GetValueOrDefault())
                    idDataDefinitions = selectDataDefinitionsDialogContext.ListSelecteds();
                ety.defaultDataDefinitions = null;
                closed.TrySetResult(true);
            };
            dialog.Show();
            await closed.Task;
        }
#endif

        /// <summary>
        /// Walks the tree depth first, visiting an item before its children; a null child list ends
        /// that branch.
        /// </summary>
        internal IEnumerable<Guid> EnumerateAccessions(IEnumerable<TrialTreeItem> node)
        {
            if (node != null)
            {
                foreach (var item in node)
                {
                    if (item.IsVariety)
                    {
                        // Prefers the accession in the item's data info; the item's own
                        // IdAccession is used only when that is missing and not Guid.Empty.
                        if (item.Data.Info?.IdAccession != null)
                        {
                            yield return item.Data.Info.IdAccession.Value;
                        }
                        else if (item.IdAccession != Guid.Empty)
                        {
                            yield return item.IdAccession;
                        }
                    }

                    // Children are searched whether or not the item is a variety.
                    foreach (var inode in EnumerateAccessions(item.Items))
                        yield return inode;
                }
            }
        }

        /// <summary>
        /// Yields the top-level trial varieties first, then the varieties of each item; null trial
        /// yields nothing, and duplicates are not removed.
        /// </summary>
        internal IEnumerable<Guid> EnumerateAccessions(Trial trial)
        {
            if (trial != null)
            {
                var trialVarieties = trial.TrialVarieties;
                for (var i = 0; i < trialVarieties.Length; ++i)
                {
                    var trialVariety = trialVarieties[i];
                    if (trialVariety.IdAccession != null)
                        yield return trialVariety.IdAccession.Value;
                }
                var items = trial.Items;
                for (var i = 0; i < items.Length; ++i)
                {
                    var item = items[i];
                    var trialItemVarieties = item.TrialItemVarieties;
                    for (var j = 0; j < trialItemVarieties.Length; ++j)
                    {
                        var trialItemVariety = trialItemVarieties[j];
                        if (trialItemVariety.Info?.IdAccession != null)
                            yield return trialItemVariety.Info.IdAccession.Value;
                    }
                }
            }
        }

    }
}
