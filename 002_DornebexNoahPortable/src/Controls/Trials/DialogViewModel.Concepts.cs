/*
 * Builds the characterization dialog for trial tree items and searches the trial tree.
 * CharacterizeTreeItemAsync gets concepts for one item from AppendConceptsAsync, then, inside
 * Global.Action, creates the dialog view model, optionally adds denominations, pedigree and
 * characteristics-summary columns, and shows the dialog. AppendConceptsAsync finds each item's
 * accession and species, applies the species or genus filter, and builds the row name, the
 * photo-browser settings and the alternating row color. It also attaches a pre-save hook that
 * copies values to the concept's original characterization group. GetPhotoMetadata uses the shared
 * trialLoaded to build the XML attached to photos, and DoSearch checks and expands the first
 * matching variety.
 */
namespace Dornebex.Noah.Portable.Controls.Trials
{
    using Lib.Tools;
    using Portable.Controls.Accessions;
    using Portable.Controls.Common;
    using Portable.Controls.FileBrowser;
    using Portable.Dialogs;
    using Portable.NoahWebService;
    using Portable.Properties;
    using Portable.Tools;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;
    using System.Windows;

    public partial class DialogViewModel : BaseModel
    {
        /// <summary>
        /// Opens a characterization dialog for a single tree item. The dialog is titled with the
        /// loaded trial's code, and only concepts whose species passes filterIdSpecies are
        /// included.
        /// </summary>
        private async Task CharacterizeTreeItemAsync(TrialTreeItem item, Guid[] idDataDefinitions, Guid filterIdSpecies)
        {
            List<CharacterizationDialogViewModel.CharacterizationConcept> concepts = new List<CharacterizationDialogViewModel.CharacterizationConcept>();
            // Runs with isSync true, so AppendConceptsAsync neither checks whether the progress
            // window is closed nor updates its value. The list starts empty, so its row-color
            // reset looks only at this item's concepts.
            await AppendConceptsAsync(concepts, new[] { item }, filterIdSpecies, true).ConfigureAwait(true);

            CharacterizationDialogViewModel characterizationDialogContext = null;

            // Everything from building the view model to Show runs inside this Global.Action
            // callback. That includes the per-concept cache lookups for the custom columns.
            Global.Action(() =>
            {
                characterizationDialogContext = new CharacterizationDialogViewModel
                {
                    WindowTitle = "Trial " + trialLoaded.Code,
                    ObjectCode = trialLoaded.Code,
                    IdDataDefinitions = idDataDefinitions,
                    Concepts = concepts.ToArray(),
                    ShowButtonViewMore = true,
                    OnSaveConcept = (row) =>
                    {
                        // Each saved row is passed to UpdateCharacterizationDataValues, which is
                        // defined elsewhere in this partial class.
                        UpdateCharacterizationDataValues(row);
                    }
                };

                characterizationDialogContext.CustomColumns = new List<CharacterizationDialogCustomColumn>();

                // All three column ids are created before any column is added, so each column's
                // InsertAfter can name the previous one. Denominations goes after Guid.Empty,
                // pedigree after denominations, and summary after pedigree. The ids exist whether
                // or not their columns are enabled.
                Guid customColumnDenominationsId = Guid.NewGuid();
                Guid customColumnPedigreeId = Guid.NewGuid();
                Guid customColumnSummaryId = Guid.NewGuid();

                // Each enabled column appends exactly one entry, either a value or null, to every
                // concept's CustomColumnDataContext. The position of an entry in that list
                // therefore matches the order in which the columns were added to CustomColumns.
                // Any new column must keep one append per concept in every branch.
                if (this.CharacterizationModifiersAddDenominations)
                {
                    /*Add denominations column*/
                    Global.Action(() =>
                    {
                        progress.Title = "Adding denominations...";
                        progress.IsIndeterminate = false;
                        // The progress bar counts concepts. The loop below sets its value to 1, 2,
                        // … up to Concepts.Length.
                        progress.Maximum = characterizationDialogContext.Concepts.Length;
                        progress.Value = 0;
                    });

                    characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn
                    {
                        Id = customColumnDenominationsId,
                        HeaderTitle = "Denominations",
                        HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate",
                        HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle",
                        HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate",
                        HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle",
                        CellTemplateName = "CharacterizationDialogCustomColumnHeaderCellTemplate",
                        InsertAfter = Guid.Empty,
                        Hidden = true,
                        CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Denominations,
                    });

                    int i = 1;

                    foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                    {
                        Global.Action(() =>
                        {
                            progress.Value = i;
                        });

                        // The list is created lazily, and whichever enabled column runs first
                        // creates it.
                        if (concept.CustomColumnDataContext == null)
                        {
                            concept.CustomColumnDataContext = new List<object>();
                        }

                        Guid? idAccession = concept.CharacterizationGroup.IdAccession;
                        // Concepts whose characterization group has no accession id get a null
                        // cell instead of a denomination string.
                        Accession accession = idAccession != null ? CacheObject.LoadAccession(idAccession.Value) : null;

                        if (accession != null)
                        {
                            List<string> allDenominations = new List<string>();

                            // Only enabled denominations count. A missing VarietyZ or
                            // denominations collection becomes an empty sequence, so the check
                            // below is false and no denomination text is added.
                            IEnumerable<Denomination> enabledDenominations = accession.VarietyZ?.Denominations?.Where(x => x.Enabled) ?? Enumerable.Empty<Denomination>();

                            if (enabledDenominations.Any())
                            {
                                // GetDenominationsString is added only when at least one
                                // denomination is enabled. The codes of the same accessions follow
                                // it in the joined cell.
                                allDenominations.Add(accession.VarietyZ.GetDenominationsString());
                            }

                            allDenominations.AddRange(accession.To_SameAccessionsCodes);

                            // The parts are joined with commas and no spaces. For example, a
                            // denominations string "Alpha" plus same-accession codes ["A1","A2"]
                            // gives "Alpha,A1,A2".
                            concept.CustomColumnDataContext
                                .Add(string.Join(",", allDenominations));
                        }
                        else
                        {
                            concept.CustomColumnDataContext
                                .Add(null);
                        }

                        i++;
                    }
                }

                // The pedigree loop does not reset the progress title or maximum. It reuses
                // whatever the previous column or the caller set, and moves the value from 1
                // upward again.
                if (this.CharacterizationModifiersAddPedigree)
                {
                    /*Add pedigree column*/

                    characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn
                    {
                        Id = customColumnPedigreeId,
                        HeaderTitle = "Pedigree",
                        HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate",
                        HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle",
                        HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate",
                        HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle",
                        CellTemplateName = "CharacterizationDialogCustomColumnHeaderPedigreeCellTemplate",
                        InsertAfter = customColumnDenominationsId,
                        Hidden = true,
                        CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Pedigree,
                    });

                    int i = 1;

                    foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                    {
                        Global.Action(() =>
                        {
                            progress.Value = i;
                        });

                        if (concept.CustomColumnDataContext == null)
                        {
                            concept.CustomColumnDataContext = new List<object>();
                        }

                        Guid? idAccession = concept.CharacterizationGroup.IdAccession;

                        if (idAccession != null)
                        {
                            // The cell carries both the pedigree list from AccessionPedigreeLabel
                            // and the cached accession's PedigreeLabel text. PedigreeString is
                            // null when the accession is not in the cache.
                            concept.CustomColumnDataContext
                                .Add(new CustomColumnPedigree
                                {
                                    Pedigree = AccessionPedigreeLabel.GetListItems(idAccession.Value, false, false, false, false),
                                    PedigreeString = CacheObject
                                        .LoadAccession(idAccession.Value)?.PedigreeLabel,
                                });
                        }
                        else
                        {
                            concept.CustomColumnDataContext
                                .Add(null);
                        }

                        i++;
                    }
                }

                // For each concept with an accession, this column holds a summary for that
                // accession and, when the parents differ, one for each parent.
                if (this.CharacterizationModifiersAddSummaryCharacteristics)
                {
                    /*Add summary column*/

                    Global.Action(() =>
                    {
                        progress.Title = "Adding characteristics summary column...";
                        progress.IsIndeterminate = false;
                        progress.Maximum = characterizationDialogContext.Concepts.Length;
                        progress.Value = 0;
                    });

                    characterizationDialogContext.CustomColumns.Add(new CharacterizationDialogCustomColumn
                    {
                        Id = customColumnSummaryId,
                        HeaderTitle = "Characteristics",
                        HeaderHorizontalTemplateName = "CharacterizationDialogCustomColumnHeaderHorizontalTemplate",
                        HeaderHorizontalStyleName = "CharacterizationDialogCustomColumnHeaderHorizontalStyle",
                        HeaderVerticalTemplateName = "CharacterizationDialogCustomColumnHeaderVerticalTemplate",
                        HeaderVerticalStyleName = "CharacterizationDialogCustomColumnHeaderVerticalStyle",
                        CellTemplateName = "CharacterizationDialogCustomColumnHeaderThreeSummaryCellTemplate",
                        InsertAfter = customColumnPedigreeId,
                        Hidden = true,
                        CustomColumnType = CharacterizationDialogCustomColumn.CustomColumnTypeEnum.Summary,
                    });

                    int i = 1;

                    foreach (CharacterizationDialogViewModel.CharacterizationConcept concept in characterizationDialogContext.Concepts)
                    {
                        Global.Action(() =>
                        {
                            progress.Value = i;
                        });

                        if (concept.CustomColumnDataContext == null)
                        {
                            concept.CustomColumnDataContext = new List<object>();
                        }

                        List<object> femaleSummary = null;
                        List<object> maleSummary = null;
                        List<object> summary = null;

                        Guid? idAccession = concept.CharacterizationGroup.IdAccession;

                        if (idAccession != null)
                        {
                            Guid? idAccessionFemale = null;
                            Guid? idAccessionMale = null;
                            // These three values are passed by ref to every GetListItems call for
                            // this concept. Whatever an earlier call leaves in them is what the
                            // next call receives.
                            Guid idCharacterization = Guid.Empty;
                            Guid? idSpeciesCharacterization = null;
                            bool hasAllPedigreeInfo = false;
                            summary = CharacteristicsSummary.GetListItems(idAccession.Value, ref idCharacterization, ref hasAllPedigreeInfo, ref idSpeciesCharacterization);

                            AccessionPedigreeInfo pedigree = CacheObject.LoadAccessionPedigreeInfo(idAccession.Value);

                            // Without pedigree info, both parent ids stay null, so the inequality
                            // check below is false and no parent summaries are built.
                            if (pedigree != null)
                            {
                                idAccessionFemale = pedigree.IdAccessionFemale;
                                idAccessionMale = pedigree.IdAccessionMale;
                            }

                            // Parent summaries are built only when the female and male ids differ.
                            // Both null, or the same accession on both sides, leaves both
                            // summaries null. If just one parent is known, only that side gets a
                            // summary.
                            if (idAccessionFemale != idAccessionMale)
                            {
                                femaleSummary = idAccessionFemale != null
                                    ? CharacteristicsSummary.GetListItems(idAccessionFemale, ref idCharacterization, ref hasAllPedigreeInfo, ref idSpeciesCharacterization)
                                    : null;

                                maleSummary = idAccessionMale != null
                                    ? CharacteristicsSummary.GetListItems(idAccessionMale, ref idCharacterization, ref hasAllPedigreeInfo, ref idSpeciesCharacterization)
                                    : null;
                            }

                            // Summary is always filled for concepts with an accession.
                            // FemaleSummary and MaleSummary may each be null, as decided above.
                            concept.CustomColumnDataContext
                                .Add(new CustomColumnCharacteristicsSummary
                                {
                                    FemaleSummary = femaleSummary,
                                    MaleSummary = maleSummary,
                                    Summary = summary,
                                });
                        }
                        else
                        {
                            concept.CustomColumnDataContext
                                .Add(null);
                        }

                        i++;
                    }
                }

                // The dialog is created with this view model and owned by this.Window. Configure
                // gets the same context before Show.
                var windowCharacterizationDialog = new CharacterizationDialog(characterizationDialogContext, this.Window);
                windowCharacterizationDialog.Configure(characterizationDialogContext);

                windowCharacterizationDialog.Loaded += (oo2, ee2) =>
                {
                };

                windowCharacterizationDialog.Closing += (oo2, ee2) =>
                {
                };

                windowCharacterizationDialog.Show();
            });
        }

        /// <summary>
        /// Appends one concept to the caller's list for each selected tree item that passes the
        /// species filter and has a characterization group. When isSync is false, it updates
        /// progress.Value before each item and returns early once the progress window is closed.
        /// Concepts appended before that point stay in the list.
        /// </summary>
        private async Task AppendConceptsAsync(List<CharacterizationDialogViewModel.CharacterizationConcept> concepts, IEnumerable<TrialTreeItem> selecteds, Guid filterIdSpecies, bool isSync = false)
        {
            // i counts only the concepts actually added, so filtered-out items do not move the
            // progress value.
            int i = 0;

            // These values carry the row-color state across iterations. The color flips each time
            // the trial variety changes from one item to the next.
            Guid? currentTrialVariety = null;
            int currentRowColor = 0;

            foreach (var treeItem in selecteds)
            {
                if (!isSync && this.progress.IsClosed)
                {
                    return;
                }

                if (!isSync)
                {
                    await Global.ActionAsync(() =>
                    {
                        this.progress.Value = i;
                    }).ConfigureAwait(true);
                }

                TrialItemVariety item = treeItem.Data;
                TrialItemVarietyPlant plant = treeItem.Plant;
                TrialItemVarietyFruit fruit = treeItem.Fruit;
                TrialItemVarietyDataCollection dataCollection = treeItem.DataCollection;

                // The trial item is looked up in the loaded trial by IdTrialItem so its client can
                // be loaded from the cache.
                TrialItem trialItem = this.trialLoaded.Items.Where(x => x.Id == treeItem.Data.IdTrialItem).FirstOrDefault();
                Client client = CacheObject.LoadClient(trialItem.IdClient);

                Accession accession = null;
                Denomination denomination = null;
                Guid idSpecies = Guid.Empty;

                Guid[] idsAccession = null;
                // A denomination takes precedence over a direct accession. The species then comes
                // from the denomination's variety, or Guid.Empty when that variety is missing.
                if (item.IdDenomination != null)
                {
                    denomination = CacheObject.LoadDenomination(item.IdDenomination.Value);

                    idSpecies = denomination.VarietyZ?.IdSpecies ?? Guid.Empty;
                    idsAccession = CacheObject.ListVarietyZAccessions(denomination.IdVarietyZ);
                    // An accession is chosen only when the variety has exactly one accession. With
                    // zero or several, accession stays null, and later there is no file browser
                    // and no Accession on the concept.
                    if (idsAccession != null && idsAccession.Length == 1)
                    {
                        accession = CacheObject.LoadAccession(idsAccession[0]);
                    }
                }
                else if (item.IdAccession != null)
                {
                    // With a direct accession, both the species and the single-element
                    // idsAccession come from that accession.
                    accession = CacheObject.LoadAccession(item.IdAccession.Value);

                    idSpecies = accession.IdSpecies;
                    idsAccession = new Guid[] { item.IdAccession.Value };
                }

                // Guid.Empty means no species filter. The filter is a species or a genus, as the
                // scope selector offers them. With a filter set, items whose species is unknown
                // (Guid.Empty) are skipped as well.
                if (filterIdSpecies != Guid.Empty && idSpecies != filterIdSpecies && CacheObject.LoadTypeSpecies(idSpecies)?.IdGenus != filterIdSpecies)
                {
                    continue;
                }

                // The row label uses the denomination name if there is one, and otherwise the
                // accession code.
                string trialVarietyName = denomination?.Name ?? accession.Code;

                // With recoding on, the characterization group name is put in front of the variety
                // name unless the two are equal ignoring case. For example, group "G12" and
                // variety "Alpha" give "G12, Alpha", while group "alpha" leaves just "Alpha".
                if (UseRecoding && !string.IsNullOrEmpty(item?.CharacterizationGroup?.Name) && !string.Equals(item?.CharacterizationGroup?.Name, trialVarietyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    trialVarietyName = item.CharacterizationGroup.Name + ", " + trialVarietyName;
                }

                // The add helper silently drops concepts without a characterization group. For the
                // rest, it installs OnPreSave and appends the concept to the list.
                Action<CharacterizationDialogViewModel.CharacterizationConcept, Guid> add =
                    (CharacterizationDialogViewModel.CharacterizationConcept myConcept, Guid myIdCharacterizationGroup) =>
                    {
                        if (myConcept.CharacterizationGroup == null)
                        {
                            return;
                        }

                        // myIdCharacterizationGroup is the group id the concept had when it was
                        // built. If the concept's group is later changed to a different one, every
                        // value being saved is duplicated with the original group id and added to
                        // the same list. The save then covers both groups. When the group is
                        // unchanged, the hook returns without copying.
                        myConcept.OnPreSave = (List<CharacterizationDataValue> l) =>
                        {
                            if (myIdCharacterizationGroup == myConcept.CharacterizationGroup.Id)
                            {
                                return;
                            }

                            List<CharacterizationDataValue> additionalList = new List<CharacterizationDataValue>();

                            foreach (var dataValue in l)
                            {
                                var newItem = new CharacterizationDataValue();

                                // Each copy starts as a property-by-property copy of the original
                                // value. Only IdCharacterizationGroup is then overwritten.
                                Global.CopyProperties(dataValue, newItem, false, null);

                                newItem.IdCharacterizationGroup = myIdCharacterizationGroup;

                                additionalList.Add(newItem);
                            }

                            l.AddRange(additionalList);
                        };

                        concepts.Add(myConcept);
                    };

                StringBuilder conceptName = new StringBuilder();
                // For plant and fruit nodes, position and repetition are read from the parent
                // variety node, because the plant or fruit node itself is not the variety row.
                TrialTreeItem refNode = plant != null || fruit != null
                    ? treeItem.Parent
                    : treeItem;
                string varietyPositionString = this.ShowVarietyPosition && !string.IsNullOrEmpty(refNode.VarietyPosition)
                    ? $"{refNode.VarietyPosition} "
                    : string.Empty;
                // Repetition shows only when the TrialsLoadRepetitions setting, ShowRepetition and
                // a non-empty repetition are all present. Position and repetition each end with a
                // space. For example, position "3", repetition "R2", variety "Alpha" and plant
                // "P1" give "3 R2 Alpha Item P1".
                string repetitionString = Settings.Default.TrialsLoadRepetitions && this.ShowRepetition && !string.IsNullOrEmpty(refNode.Repetition)
                    ? $"{refNode.Repetition} "
                    : string.Empty;
                conceptName.Append(varietyPositionString + repetitionString);

                conceptName.Append(trialVarietyName);
                if (plant != null)
                {
                    conceptName.Append(" Item ");
                    conceptName.Append(plant.Code);
                }
                if (fruit != null)
                {
                    conceptName.Append(" Fruit ");
                    conceptName.Append(fruit.Code);
                }

                if (dataCollection != null)
                {
                    StringBuilder dataCode = new StringBuilder();

                    string rootType = string.Empty;
                    string rootCode = string.Empty;

                    // The loop climbs from this node through nested data collections and puts each
                    // code in front of the path. For example, D2 under D1 under a plant gives
                    // "D1/D2". It stops at the first plant, fruit or variety node and records that
                    // node's type and code as the root.
                    TrialTreeItem current = treeItem;

                    while (current != null)
                    {
                        if (current.DataCollection != null)
                        {
                            if (dataCode.Length > 0)
                            {
                                dataCode.Insert(0, "/");
                            }
                            dataCode.Insert(0, current.DataCollection.Code);
                            current = current.Parent;
                        }
                        else if (current.Plant != null)
                        {
                            rootType = "Plant";
                            rootCode = current.Plant.Code;
                            current = null;
                        }
                        else if (current.Fruit != null)
                        {
                            rootType = "Fruit";
                            rootCode = current.Fruit.Code;
                            current = null;
                        }
                        else if (current.IsVariety)
                        {
                            rootType = "Variety";
                            rootCode = current.Name;
                            current = null;
                        }
                    }

                    // Under a variety root with recoding on, the data-collection path is left out,
                    // giving "Alpha, Variety: Alpha". In every other case the path is added after
                    // the root, for example "…, Plant: P1, D1/D2".
                    if (rootType == "Variety")
                    {
                        if (UseRecoding == false)
                        {
                            conceptName.Append(", ");
                            conceptName.Append(rootType);
                            conceptName.Append(": ");
                            conceptName.Append(rootCode);
                            conceptName.Append(", ");
                            conceptName.Append(dataCode.ToString());
                        }
                        else
                        {
                            conceptName.Append(", ");
                            conceptName.Append(rootType);
                            conceptName.Append(": ");
                            conceptName.Append(rootCode);
                        }
                    }
                    else
                    {
                        conceptName.Append(", ");
                        conceptName.Append(rootType);
                        conceptName.Append(": ");
                        conceptName.Append(rootCode);
                        conceptName.Append(", ");
                        conceptName.Append(dataCode.ToString());
                    }
                }

                // This is the same single-accession rule as above, applied again here. It feeds
                // both the file browser and the concept's Accession property.
                Accession firstAccession = idsAccession != null && idsAccession.Length == 1
                    ? CacheObject.LoadAccession(idsAccession[0])
                    : null;

                // The photo filename prefix is "Item-<code>_" for a plant, otherwise
                // "Fruit-<code>_" for a fruit, and empty for anything else.
                string prefix = !string.IsNullOrEmpty(plant?.Code)
                    ? $"Item-{plant.Code}_"
                    : !string.IsNullOrEmpty(fruit?.Code)
                        ? $"Fruit-{fruit.Code}_"
                        : string.Empty;

                CharacterizationGroup characterizationGroup = null;
                CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType? type = null;

                // The characterization group and concept type come from the most specific part in
                // this order: plain variety, then plant, then fruit, then data collection. A
                // data-collection concept keeps a null type.
                if (plant == null && fruit == null && dataCollection == null)
                {
                    characterizationGroup = item.CharacterizationGroup;

                    type = CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.TrialVariety;
                }
                else if (plant != null)
                {
                    characterizationGroup = plant.CharacterizationGroup;

                    type = CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.TrialPlant;
                }
                else if (fruit != null)
                {
                    characterizationGroup = fruit.CharacterizationGroup;

                    type = CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.TrialFruit;
                }
                else if (dataCollection != null)
                {
                    characterizationGroup = dataCollection.CharacterizationGroup;
                }

                // Row colors alternate between 0 and 1 each time IdTrialVariety changes between
                // consecutive items. For example, trial varieties A, A, B, C give colors 0, 0, 1,
                // 0.
                if (currentTrialVariety != null && currentTrialVariety != treeItem.Data?.IdTrialVariety)
                {
                    currentRowColor = currentRowColor != 0 ? 0 : 1;
                }

                currentTrialVariety = treeItem.Data?.IdTrialVariety;

                var concept = new CharacterizationDialogViewModel.CharacterizationConcept
                {
                    CharacterizationGroup = characterizationGroup,
                    Name = conceptName.ToString(),
                    FileBrowser = idsAccession == null || idsAccession.Length != 1
                        ? null
                        : new CharacterizationDialogViewModel.CharacterizationConceptFileBrowser
                        {
                            IdObject = idsAccession[0],
                            ObjectType = ObjectType.Accession,
                            Title = conceptName.ToString(),
                            Root = firstAccession.Code.ToString(),
                            PhotoFilenamePattern = $"{prefix}{trialLoaded.Code}_{firstAccession.Code}_@YEAR@MONTH@DAY_@HOUR@MINUTE@SECOND",
                            PhotoMetadata = this.GetPhotoMetadata(treeItem),
                        },
                    Type = type,
                    Accession = firstAccession,
                    RowColor = currentRowColor,
                };

                // Guid.Empty is passed only when the group is null, and in that case add returns
                // before using it.
                add(concept, characterizationGroup?.Id ?? Guid.Empty);
                i++;

                accession = null;
                denomination = null;
                idsAccession = null;
                characterizationGroup = null;
                type = null;
            }

            // If no concept in the list, including any present before this call, is a plant, fruit
            // or data-collection row, all colors are set back to 0. A list of plain varieties
            // therefore has no striping.
            if (!concepts.Where(x => x.Type != CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.TrialVariety).Any())
            {
                foreach (var concept in concepts)
                {
                    concept.RowColor = 0;
                }
            }
        }

        /// <summary>
        /// Returns an XML document with a "metadata" root. It contains the trial element first,
        /// then, for each part the tree item has (variety data, plant, fruit, data collection),
        /// that part's characterization group followed by an element with its ids and code. Missing
        /// parts write nothing.
        /// </summary>
        private string GetPhotoMetadata(TrialTreeItem treeItem)
        {
            NoahXMLBuilder xml = new NoahXMLBuilder("metadata", true);

            AppendPhotoMetadata(xml, this.trialLoaded);

            if (treeItem.Data != null)
            {
                AppendPhotoMetadata(xml, treeItem.Data.CharacterizationGroup);

                xml.StartElement("trialItemVariety");
                xml.WriteValue("id", treeItem.Data.Id.ToString());
                xml.WriteValue("idTrialItem", treeItem.Data.IdTrialItem.ToString());
                xml.WriteValue("idTrialVariety", treeItem.Data.IdTrialVariety.ToString());
                xml.EndElement();
            }

            if (treeItem.Plant != null)
            {
                AppendPhotoMetadata(xml, treeItem.Plant.CharacterizationGroup);

                xml.StartElement("trialItemVarietyPlant");
                xml.WriteValue("id", treeItem.Plant.Id.ToString());
                xml.WriteValue("code", treeItem.Plant.Code.ToString());
                xml.EndElement();
            }

            if (treeItem.Fruit != null)
            {
                AppendPhotoMetadata(xml, treeItem.Fruit.CharacterizationGroup);

                xml.StartElement("trialItemVarietyFruit");
                xml.WriteValue("id", treeItem.Fruit.Id.ToString());
                xml.WriteValue("code", treeItem.Fruit.Code.ToString());
                xml.EndElement();
            }

            if (treeItem.DataCollection != null)
            {
                AppendPhotoMetadata(xml, treeItem.DataCollection.CharacterizationGroup);

                xml.StartElement("trialItemVarietyDataCollection");
                xml.WriteValue("id", treeItem.DataCollection.Id.ToString());
                xml.WriteValue("code", treeItem.DataCollection.Code.ToString());
                xml.WriteValue("idParent", treeItem.DataCollection.IdParent.ToString());
                xml.WriteValue("parentType", treeItem.DataCollection.ParentType.ToString());
                xml.EndElement();
            }

            // Close comes before GetXML so the builder's open elements are finished before the
            // text is read.
            xml.Close();

            return xml.GetXML();
        }

        /// <summary>
        /// Writes a characterizationGroup element holding only the id, or nothing when the group is
        /// null.
        /// </summary>
        private static void AppendPhotoMetadata(NoahXMLBuilder xml, CharacterizationGroup characterizationGroup)
        {
            if (characterizationGroup != null)
            {
                xml.StartElement("characterizationGroup");
                xml.WriteValue("id", characterizationGroup.Id.ToString());
                xml.EndElement();
            }
        }

        /// <summary>
        /// Writes a trial element with id and code, or nothing when the trial is null.
        /// </summary>
        private static void AppendPhotoMetadata(NoahXMLBuilder xml, Trial trial)
        {
            if (trial != null)
            {
                xml.StartElement("trial");
                xml.WriteValue("id", trial.Id.ToString());
                xml.WriteValue("code", trial.Code.ToString());
                xml.EndElement();
            }
        }

        /// <summary>
        /// Checks the accession sources in a fixed order. The accession in Data.Info comes first. A
        /// set IdDenomination is checked next and leaves the result null. Data.IdAccession is used
        /// only when neither of those is set.
        /// </summary>
        public NoahWebService.Accession LoadAccessionByTreeItem(TrialTreeItem item)
        {
            NoahWebService.Accession accession = null;
            if (item.Data.Info?.IdAccession != null)
            {
                accession = CacheObject.LoadAccession(item.Data.Info.IdAccession.Value);
            }
            else if (item.Data.IdDenomination != null)
            {
            }
            else if (item.Data.IdAccession != null)
            {
                accession = CacheObject.LoadAccession(item.Data.IdAccession.Value);
            }
            return accession;
        }

        /// <summary>
        /// Returns true when a matching variety in the selected trial item was found, checked and
        /// selected. Without a selected trial item it shows a warning and returns false.
        /// </summary>
        private bool DoSearch(string search, ObservableCollection<TrialTreeItem> list)
        {
            bool found = false;

            if (SelectedTrialItem == null)
            {
                NoahMessageBox.Show("Please, select a field", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Warning, null, null, null, true);
                return false;
            }

            // Without KeepChecks, the previous selection is cleared before searching.
            if (!KeepChecks)
            {
                SelectedItem = null;
            }

            var plainList = GetPlainList(list, 0, int.MaxValue);
            // In the first pass, nodes from other trial items are always unchecked. Nodes of the
            // selected trial item keep their checks only when KeepChecks is on.
            foreach (var item in plainList)
            {
                if (item.Item.Id != SelectedTrialItem.Id)
                {
                    item.IsChecked = false;
                    continue;
                }

                if (KeepChecks)
                {
                    continue;
                }

                item.IsChecked = false;
            }

            // The tree is flattened again after unchecking, and the search walks this second list.
            var plainListAfterChecks = GetPlainList(list, 0, int.MaxValue);
            foreach (var item in plainListAfterChecks)
            {
                if (found == false)
                {
                    if (item.IsVariety && item.Item.Id == SelectedTrialItem.Id)
                    {
                        // A variety matches when its name contains Search ignoring case, or when
                        // its position equals Search exactly ignoring case. For example, "lph"
                        // matches "Alpha", and "12" matches position "12" but not "112". Only the
                        // first match is used.
                        if (item.Name.IndexOf(Search, StringComparison.OrdinalIgnoreCase) > -1 || string.Compare(item.VarietyPosition, Search, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            found = true;

                            // Every ancestor is expanded so the matched node becomes visible in
                            // the tree.
                            var x = item.Parent;
                            while (x != null)
                            {
                                x.IsExpanded = true;
                                x = x.Parent;
                            }

                            item.IsChecked = true;
                            SelectedItem = item;

                            break;
                        }
                    }
                }
            }

            return found;
        }
    }
}
