/*
 * Gathers the trial tree rows the user checked and the accessions behind them, then prepares a
 * characterization editor with extra columns for those accessions. CollectCheckedTreeItemsAsync
 * fills two lists owned by the caller and reports through the shared progress object, whose
 * IsClosed flag stops the walk. SetupCharacterizationCustomColumns takes those accessions, warms
 * the CacheObject caches for origins, pedigree and summaries, then waits on the editor task and
 * appends columns. Each column this code adds gives every concept one entry in
 * CustomColumnDataContext, so the entries line up with the column order.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Trials {
    public partial class DialogViewModel : BaseModel {
        /// <summary>
        /// Walks the second level of TreeItems and everything below it, appending rows to selecteds
        /// and, for each selected second-level row, its accession to accessions. Returns false as
        /// soon as the progress window is seen closed; rows found before that stay in the lists.
        /// </summary>
        private async Task<bool> CollectCheckedTreeItemsAsync(List<TrialTreeItem> selecteds, List<Accession> accessions)
        {
            bool abort = false;
            // The lambda calls itself, so the variable must be declared and assigned before the
            // lambda body is assigned to it.
            Action<TrialTreeItem> addSubNodes = null;
            addSubNodes = node =>
            {
                foreach (TrialTreeItem child in node.Items)
                {
                    // Checked children are added and searched further, indeterminate (null)
                    // children are searched but not added, and unchecked children are skipped with
                    // their whole subtree.
                    if (child.IsChecked.GetValueOrDefault())
                    {
                        selecteds.Add(child);
                        addSubNodes(child);
                    }
                    else if (!child.IsChecked.HasValue)
                    {
                        addSubNodes(child);
                    }
                }
            };
            foreach (TrialTreeItem item in TreeItems)
            {
                // Checked once per top-level item as well as per child, so a close during the
                // inner loop ends the outer loop on its next pass.
                if (progress.IsClosed)
                {
                    abort = true;
                    break;
                }
                foreach (TrialTreeItem subItem in item.Items)
                {
                    if (progress.IsClosed)
                    {
                        abort = true;
                        break;
                    }
                    // Advances the progress bar once for each second-level row, whether or not it
                    // is selected.
                    await Global.ActionAsync(() => { progress.Value++; });
                    // An indeterminate row counts as checked only when plants or fruits are shown:
                    // with IsChecked null, ShowPlants false and ShowFruits true, the row is
                    // selected.
                    if (subItem.IsChecked ?? (ShowPlants || ShowFruits))
                    {
                        // With ExcludeVarietyRow set, a variety row is left out of selecteds, but
                        // its accession is still collected below.
                        if (!(ExcludeVarietyRow && subItem.IsVariety))
                        {
                            selecteds.Add(subItem);
                        }
                        // Awaited before the next row, so only one call appends to the shared
                        // accessions list at a time.
                        await Task.Run(() => AddItemAccession(subItem, accessions));
                    }
                    // Runs whatever the row's own check state is; rows found this way go into
                    // selecteds only, and no accession is loaded for them.
                    if (subItem.Items != null && subItem.Items.Count > 0)
                    {
                        addSubNodes(subItem);
                    }
                }
            }
            return !abort;
        }

        /// <summary>
        /// Prefers the accession id in Data.Info; falls back to Data.IdAccession only when the row
        /// has no denomination id. When neither applies, nothing is appended.
        /// </summary>
        private void AddItemAccession(TrialTreeItem subItem, List<Accession> accessions)
        {
            TrialItemVarietyInfo info = subItem.Data.Info;
            if (info != null && info.IdAccession.HasValue)
            {
                accessions.Add(CacheObject.LoadAccession(subItem.Data.Info.IdAccession.Value));
            }
            else if (!subItem.Data.IdDenomination.HasValue && subItem.Data.IdAccession.HasValue)
            {
                accessions.Add(CacheObject.LoadAccession(subItem.Data.IdAccession.Value));
            }
        }

        /// <summary>
        /// Preloads cache data while the editor loads in dialogTask, then blocks on that task and
        /// adds the Denominations, Pedigree, Characteristics, company and Fast scroll columns.
        /// Returns null when the task yields no editor.
        /// </summary>
        private CharacterizationDialogViewModel SetupCharacterizationCustomColumns(Task<CharacterizationDialogViewModel> dialogTask, List<Accession> accessions)
        {
            // Origins are loaded only with the pedigree option on, and are skipped for the company
            // whose Id matches this fixed Guid.
            if (CharacterizationModifiersAddPedigree && Global.Company.Id != new Guid("692512C3-133D-4DCC-AC4F-43F7CFA7FEE2"))
            {
                Global.Action(() =>
                {
                    progress.Title = "Loading origins...";
                    progress.IsIndeterminate = true;
                });
                // Later queries skip null entries, so the accessions list may hold them.
                CacheObject.LoadAccessionOriginsMultiple(accessions.Where(x => x != null).Select(x => x.Id).ToArray(), progress.CancelSignal);
            }
            // Pedigree info is also needed for summaries, since the summary step reads each
            // accession's parents.
            if (CharacterizationModifiersAddPedigree || CharacterizationModifiersAddSummaryCharacteristics)
            {
                Global.Action(() =>
                {
                    progress.Title = "Loading pedigree info...";
                    progress.IsIndeterminate = true;
                });
                CacheObject.LoadAccessionPedigreeInfo(accessions.Where(x => x != null).Select(x => x.Id).ToArray(), progress.CancelSignal);
            }
            if (CharacterizationModifiersAddSummaryCharacteristics)
            {
                Global.Action(() =>
                {
                    progress.Title = "Loading accessions for summary...";
                    progress.IsIndeterminate = true;
                });
                // Summaries are needed for each accession and for its female and male parents.
                List<Guid> idAccessions = new List<Guid>();
                idAccessions.AddRange(accessions.Where(x => x != null).Select(x => x.Id));
                if (CharacterizationModifiersAddSummaryCharacteristics)
                {
                    idAccessions.AddRange(accessions.Where(x => x != null && x.PedigreeInfo != null && x.PedigreeInfo.IdAccessionFemale.HasValue).Select(x => x.PedigreeInfo.IdAccessionFemale.Value));
                    idAccessions.AddRange(accessions.Where(x => x != null && x.PedigreeInfo != null && x.PedigreeInfo.IdAccessionMale.HasValue).Select(x => x.PedigreeInfo.IdAccessionMale.Value));
                }
                // Distinct drops repeats, e.g. two accessions sharing a mother contribute that
                // mother's id once.
                Accession[] summaryAccessions = CacheObject.LoadAccessions(idAccessions.Distinct().ToArray(), progress.CancelSignal);
                Global.Action(() =>
                {
                    progress.Title = "Loading summaries...";
                    progress.IsIndeterminate = true;
                });
                // Summaries are listed per characterization group, so accessions in the same group
                // trigger a single load.
                Guid[] idCharacterizationGroups = summaryAccessions.Where(x => x != null).Select(x => x.IdCharacterizationGroup).Distinct().ToArray();
                CacheObject.ListCharacteristicsSummary(idCharacterizationGroups, progress.CancelSignal);
            }

            // Waits here, after all preloading above, for the editor being built by the caller's
            // task.
            CharacterizationDialogViewModel characterizationDialogContext = dialogTask.Result;
            // A cancelled load gives no editor.
            if (characterizationDialogContext == null) return null;
            // Fresh ids each call; the pedigree column points at the denominations column and the
            // summary column at the pedigree column through InsertAfter.
            Guid denominationsColumnGuid = Guid.NewGuid();
            Guid pedigreeColumnGuid = Guid.NewGuid();
            Guid summaryColumnGuid = Guid.NewGuid();
            Guid fastScrollColumnGuid = Guid.NewGuid();
            // Progress counts from 1, so with 3 concepts the bar shows 1, 2, 3 and ends at
            // Maximum.
            int index = 1;

            if (CharacterizationModifiersAddDenominations)
            {
                Global.Action(() =>
                {
                    progress.Title = "Adding denominations...";
                    progress.IsIndeterminate = false;
                    progress.Maximum = characterizationDialogContext.Concepts.Length;
                    progress.Value = 0;
                });
                characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn() { Id = denominationsColumnGuid, HeaderTitle = "Denominations", HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate", HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle", HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate", HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle", CellTemplateName = "CharacterizationDialogCustomColumnHeaderCellTemplate", InsertAfter = Guid.Empty, Hidden = true, CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Denominations });
                foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                {
                    // Set before the concept is processed, so the bar shows the concept currently
                    // being worked on.
                    Global.Action(() => { progress.Value = index; });
                    if (concept.CustomColumnDataContext == null)
                    {
                        concept.CustomColumnDataContext = new List<object>();
                    }
                    Guid? idAccession = concept.CharacterizationGroup.IdAccession;
                    Accession accession = idAccession.HasValue ? CacheObject.LoadAccession(idAccession.Value) : null;
                    if (accession != null)
                    {
                        List<string> labels = new List<string>();
                        IEnumerable<Denomination> denominations = accession.VarietyZ?.Denominations;
                        // A missing VarietyZ or a list with no enabled denominations leaves out
                        // the denominations text.
                        if ((denominations ?? Enumerable.Empty<Denomination>()).Where(x => x.Enabled).Any())
                        {
                            labels.Add(accession.VarietyZ.GetDenominationsString());
                        }
                        labels.AddRange(accession.To_SameAccessionsCodes);
                        // With a denominations string "A" and same-accession codes X and Y, the
                        // cell reads "A, X, Y".
                        concept.CustomColumnDataContext.Add(string.Join(", ", labels));
                    }
                    else
                    {
                        // A null still takes a slot, keeping this concept's entries aligned with
                        // the columns.
                        concept.CustomColumnDataContext.Add(null);
                    }
                    index++;
                }
            }

            index = 1;
            if (CharacterizationModifiersAddPedigree)
            {
                Global.Action(() =>
                {
                    progress.Title = "Adding pedigree column...";
                    progress.IsIndeterminate = false;
                    progress.Maximum = characterizationDialogContext.Concepts.Length;
                    progress.Value = 0;
                });
                // Uses the pedigree cell template, which receives both the item list and the
                // accession's pedigree label.
                characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn() { Id = pedigreeColumnGuid, HeaderTitle = "Pedigree", HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate", HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle", HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate", HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle", CellTemplateName = "CharacterizationDialogCustomColumnHeaderPedigreeCellTemplate", InsertAfter = denominationsColumnGuid, Hidden = true, CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Pedigree });
                foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                {
                    Global.Action(() => { progress.Value = index; });
                    if (concept.CustomColumnDataContext == null)
                    {
                        concept.CustomColumnDataContext = new List<object>();
                    }
                    Guid? idAccession = concept.CharacterizationGroup.IdAccession;
                    if (idAccession.HasValue)
                    {
                        // The accession load may give null, in which case PedigreeString is null
                        // while the item list is still built.
                        concept.CustomColumnDataContext.Add(new CustomColumnPedigree() { Pedigree = AccessionPedigreeLabel.GetListItems(idAccession.Value, false, false, false, false), PedigreeString = CacheObject.LoadAccession(idAccession.Value)?.PedigreeLabel });
                    }
                    else
                    {
                        concept.CustomColumnDataContext.Add(null);
                    }
                    index++;
                }
            }

            if (CharacterizationModifiersAddSummaryCharacteristics)
            {
                Global.Action(() =>
                {
                    progress.Title = "Adding parentals characteristics columns...";
                    progress.IsIndeterminate = false;
                    progress.Maximum = characterizationDialogContext.Concepts.Length;
                    progress.Value = 0;
                });
                characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn() { Id = summaryColumnGuid, HeaderTitle = "Characteristics", HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate", HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle", HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate", HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle", CellTemplateName = "CharacterizationDialogCustomColumnHeaderThreeSummaryCellTemplate", InsertAfter = pedigreeColumnGuid, Hidden = true, CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Summary });
                index = 1;
                foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                {
                    Global.Action(() => { progress.Value = index; });
                    if (concept.CustomColumnDataContext == null)
                    {
                        concept.CustomColumnDataContext = new List<object>();
                    }
                    List<object> femaleSummary = null;
                    List<object> maleSummary = null;
                    List<object> summary = null;
                    Guid? idAccession = concept.CharacterizationGroup.IdAccession;
                    if (idAccession.HasValue)
                    {
                        // These are passed by ref to all three GetListItems calls, so values left
                        // by one call go into the next.
                        Guid summaryId = Guid.Empty;
                        Guid? summaryOptionalId = null;
                        bool summaryFlag = false;
                        summary = CharacteristicsSummary.GetListItems(idAccession.Value, ref summaryId, ref summaryFlag, ref summaryOptionalId);
                        AccessionPedigreeInfo pedigreeInfo = CacheObject.LoadAccessionPedigreeInfo(idAccession.Value);
                        if (pedigreeInfo != null)
                        {
                            Guid? idFemale = pedigreeInfo.IdAccessionFemale;
                            Guid? idMale = pedigreeInfo.IdAccessionMale;
                            // Parent summaries are loaded only when the two parent ids differ:
                            // female null and male set gives only a male summary, while both null
                            // or both the same id gives neither.
                            if (idFemale != idMale)
                            {
                                femaleSummary = idFemale.HasValue ? CharacteristicsSummary.GetListItems(idFemale, ref summaryId, ref summaryFlag, ref summaryOptionalId) : null;
                                maleSummary = idMale.HasValue ? CharacteristicsSummary.GetListItems(idMale, ref summaryId, ref summaryFlag, ref summaryOptionalId) : null;
                            }
                        }
                        concept.CustomColumnDataContext.Add(new CustomColumnCharacteristicsSummary() { FemaleSummary = femaleSummary, MaleSummary = maleSummary, Summary = summary });
                    }
                    else
                    {
                        concept.CustomColumnDataContext.Add(null);
                    }
                    index++;
                }
            }

            // Company columns are appended after the three optional ones and before the fast
            // scroll column.
            characterizationDialogContext.AppendCompanyCustomColumns("trials");
            Global.Action(() =>
            {
                progress.Title = "Adding fast scroll column...";
                progress.IsIndeterminate = false;
                progress.Maximum = characterizationDialogContext.Concepts.Length;
                progress.Value = 0;
            });
            // Has no cell template; its InsertAfter is Guid.Empty, as for the denominations
            // column.
            characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn() { Id = fastScrollColumnGuid, HeaderTitle = "Fast scroll", HeaderHorizontalTemplateName = "CharacterizationDialogFastScrollColumnHeaderHorizontalTemplate", HeaderHorizontalStyleName = "CharacterizationDialogFastScrollColumnHeaderHorizontalStyle", HeaderVerticalTemplateName = "CharacterizationDialogFastScrollColumnHeaderVerticalTemplate", HeaderVerticalStyleName = "CharacterizationDialogFastScrollColumnHeaderVerticalStyle", CellTemplateName = null, InsertAfter = Guid.Empty, Hidden = true, CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.FastScroll });
            foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
            {
                if (concept.CustomColumnDataContext == null)
                {
                    concept.CustomColumnDataContext = new List<object>();
                }
                // One null per concept fills this column's slot in the data list.
                concept.CustomColumnDataContext.Add(null);
            }
            // The caller receives the same editor instance the task produced, now with its columns
            // and cell data in place.
            return characterizationDialogContext;
        }
    }
}
