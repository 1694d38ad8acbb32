using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;
using static Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationConcept;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel : Dornebex.Noah.Lib.Tools.BaseModel
    {
        public partial class TrialData : Dornebex.Noah.Lib.Tools.BaseModel
        {
            private string type;
            private string time;
            private string cycle;
            private string crop;
            private string state;
            private string goal;

            public string Type
            {
                get => this.type;
                set
                {
                    if (this.type != value)
                    {
                        this.type = value;
                        this.RaisePropertyChanged("Type");
                    }
                }
            }

            public string Time
            {
                get => this.time;
                set
                {
                    if (this.time != value)
                    {
                        this.time = value;
                        this.RaisePropertyChanged("Time");
                    }
                }
            }

            public string Cycle
            {
                get => this.cycle;
                set
                {
                    if (this.cycle != value)
                    {
                        this.cycle = value;
                        this.RaisePropertyChanged("Cycle");
                    }
                }
            }

            public string Crop
            {
                get => this.crop;
                set
                {
                    if (this.crop != value)
                    {
                        this.crop = value;
                        this.RaisePropertyChanged("Crop");
                    }
                }
            }

            public string State
            {
                get => this.state;
                set
                {
                    if (this.state != value)
                    {
                        this.state = value;
                        this.RaisePropertyChanged("State");
                    }
                }
            }

            public string Goal
            {
                get => this.goal;
                set
                {
                    if (this.goal != value)
                    {
                        this.goal = value;
                        this.RaisePropertyChanged("Goal");
                    }
                }
            }
        }

        [JsonObject]
        public class CustomColumnCharacteristicsSummary
        {
            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<object> FemaleSummary { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<object> MaleSummary { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<object> Summary { get; set; }
        }

        [JsonObject]
        public class CustomColumnPedigree
        {
            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<object> Pedigree { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<object> Summary { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public string PedigreeString { get; set; }
        }

        public async Task InitializeAsync(Guid? idDataDefinitions, string codeToLoad, Trial trialLoaded, string title, ProgressDialog progressDialog)
        {
            try
            {
                await Global.ActionAsync(() =>
                {
                    this.progress.Title = "Loading trial...";
                });
                var searchResult = default(Guid[]);
                // When the code does not match a trial, it is used as a keyword search. If any
                // matches exist, the list dialog is scheduled to open and initialization stops
                // without loading a trial or adding an error.
                var trial = CacheObject.LoadTrialByCode(codeToLoad);
                if (trial == null)
                {
                    searchResult = Global
                        .CallAPI(x => x.ListTrialsByKeywords(out int total, codeToLoad, null), true);

                    if (searchResult != null && searchResult.Length > 0)
                    {
                        // Opening the list is deferred through the job scheduler rather than
                        // executed inline during initialization.
                        Global.JobSchedule.AddDispatcher(100, () =>
                        {
                            this.OpenListTrialsCommand.Execute(searchResult);
                        });

                        return;
                    }
                }
                // trial is null here either when the keyword search found nothing or when it
                // returned null; both cases report "Not exists".
                if (trial != null)
                {
                    await Global.ActionAsync(() =>
                    {
                        this.progress.Title = "Trial loaded";
                    });
                    this.trialLoaded = trial;
                    if (trial.Configuration?.DefaultDataDefinitions != null)
                    {
                        // Copied into a HashSet so the membership tests made later when choosing
                        // denominations are fast and duplicate ids collapse.
                        this.defaultDataDefinitions = new HashSet<Guid>(trial.Configuration?.DefaultDataDefinitions);
                    }
                    else
                    {
                        this.defaultDataDefinitions = null;
                    }
                    // UseRecoding is a static member, so loading a trial changes it for every
                    // DialogViewModel, not only this one.
                    DialogViewModel.UseRecoding = trial.UseRecoding;

                    // These flags are cleared before the tree is reloaded, so values from a
                    // previously loaded trial do not carry over.
                    this.HasPlants = false;
                    this.HasFruits = false;
                    this.HasDataCollection = false;
                    this.TrialToLoad = trial.Code;

                    // A trial without a species looks up Guid.Empty; Species is then set only when
                    // that lookup returns a value.
                    var species = CacheObject.LoadTypeSpecies(trial.IdSpecies ?? Guid.Empty);

                    this.TrialInfo = new TrialData
                    {
                        Species = species?.CommonName,
                        CreatedAt = trial.CreatedAt,
                        Technical = trial.Technical,
                        Season = trial.Season,
                        Type = trial.Type,
                        Time = trial.Time,
                        Cycle = trial.Cycle,
                        Crop = trial.Crop.HasValue ? this.trialLoaded.Crop.Value.ToString() : string.Empty,
                        State = trial.State.ToString(),
                        Goal = trial.Goal
                    };
                    await this.ReloadTreeAsync();
                }
                else
                {
                    this.AddError(nameof(TrialToLoad), "Not exists");
                }
            }
            catch (Exception)
            {
                this.AddError(nameof(TrialToLoad), "Error");
            }
        }

        /// <summary>
        /// Runs the given work and then, on the UI dispatcher, closes the progress dialog and
        /// clears IsLoading. If t throws, neither step runs and IsLoading stays true.
        /// </summary>
        private async Task LoaderAsync(Func<Task> t)
        {
            await t();
            await Global.ActionAsync(() =>
            {
                this.Dialog.Close(this.progress);
                this.IsLoading = false;
            });
        }

#if TREE_CONCEPTS
        // Out of the build: nothing calls it, and it needs a flat Tree of trial varieties, concepts
        // with Number, LocalCode_Text, Code, CodeType, TypeInfo, Management and parents, per-concept
        // custom columns, binding-expression columns, Global.Denominations and dialogfactory, which
        // exist nowhere, and it passes a Guid? where the editor takes its data definitions' Guid[]
        // (the editor's parameterless constructor and InitializeAsync exist). The characterization
        // of the checked items is LoadCharacterizations (the gateway's characterization file).
        /// <summary>
        /// Builds the characterization screen for the tree items whose IdTrialItemVariety appears
        /// in conceptsToLoad. Expects InitializeAsync to have set trialLoaded already, since
        /// ObjectCode is read from it.
        /// </summary>
        public async Task CreateCharacterizationAsync(Guid? idDataDefinitions, string title, string codeToLoad, ProgressDialog progress, Trial trialLoaded, string[] conceptsToLoad)
        {
            var characterizationDialogContext = new CharacterizationDialogViewModel
            {
                WindowTitle = string.Join(" ", title),
                NameForOfflineWork = string.Join(" ", title),
                ObjectCode = this.trialLoaded.Code,
                IdDataDefinitions = idDataDefinitions
            };

            // Items without an accession are dropped, because the concept's pedigree parents and
            // custom column are read from x.Accession.
            var concepts = this.Tree
                        .Where(x => x.Accession != null)
                        .Where(x => conceptsToLoad.Contains(x.IdTrialItemVariety.ToString()))
                        .Select(x =>
                        {
                            var trialItemVarietyData = TrialItemVarietyDataCollection.FromTrieItemVarietyId(x.IdTrialItemVariety);

                            return new CharacterizationDialogViewModel.CharacterizationConcept
                            {
                                Id = x.IdTrialItemVariety,
                                Number = x.TrialVariety.Number,
                                LocalCode_Text = x.TrialVariety.LocalCode,
                                Code = trialItemVarietyData.IdAccession,
                                CodeType = trialItemVarietyData.Accession.Type,
                                TypeInfo = trialItemVarietyData.TypeInfo,
                                Management = x.TrialVariety.Management,
                                IdAccessionParent1 = x.Accession.PedigreeInfo != null && x.Accession.PedigreeInfo.IdAccessionFemale.HasValue ? (Guid?)x.Accession.PedigreeInfo.IdAccessionFemale.Value : null,
                                IdAccessionParent2 = x.Accession.PedigreeInfo != null && x.Accession.PedigreeInfo.IdAccessionMale.HasValue ? (Guid?)x.Accession.PedigreeInfo.IdAccessionMale.Value : null,
                                Type = x.IdTrialVariety != null ? CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.TrialVariety : CharacterizationDialogViewModel.CharacterizationConcept.CharacterizationConceptType.Exotic,
                                CustomColumns = new List<CharacterizationConceptCustomColumn>
                                {
                                    new CharacterizationConceptCustomColumn
                                    {
                                        Id = x.Accession.IdCharacterizationGroup,
                                        DisplayName = x.Accession.CharacterizationGroup.Denomination
                                    }
                                }
                            };
                        }).ToList();

            characterizationDialogContext.Concepts = concepts.ToArray();
            characterizationDialogContext.ShowButtonViewMore = true;
            characterizationDialogContext.ShowPreviousData = false;
            characterizationDialogContext.PortableHideNumberOfPhotos = Global.Company.Configuration?.PortableHideNumberOfPhotos ?? false;
            characterizationDialogContext.ShowNextAccessionButtons = concepts.Where(x => x.Type != CharacterizationConceptType.TrialVariety).Any();
            characterizationDialogContext.CustomColumns = new List<CharacterizationDialogCustomColumn>();

            #region Number Of Photos
            // The photo-count column is added unless the company configuration hides photo counts
            // explicitly; a missing configuration still shows it.
            if (Global.Company.Configuration?.PortableHideNumberOfPhotos != true)
            {
                var customColumnNumberOfPhotos = new CharacterizationDialogCustomColumn
                {
                    Width = 50,
                    ColumnKey = "numberOfPhotos.column",
                    ColumnBindingKey = "Photos",
                    BindingExpression = "<MultiBinding Converter=\"{local:NumberOfPhotosConverter }\"><Binding /><Binding Path=\"CustomColumns[customColumn_numberOfPhotos_index].CustomValue.Photos\" /></MultiBinding>"
                };
                customColumnNumberOfPhotos.HeaderValue = VisualTreeHelpers.TryFindResource("NumberOfPhotos") as string;
                characterizationDialogContext.CustomColumns.Add(customColumnNumberOfPhotos);
            }
            #endregion

            #region Pedigree
            await Global.ActionAsync(() =>
            {
                this.progress.Title = "Adding pedigree column...";
                this.progress.IsIndeterminate = false;
                this.progress.Maximum = (decimal)characterizationDialogContext.Concepts.Length;
                this.progress.Value = 0;
            });

            // The progress value is set before index is incremented, so it runs from 0 up to
            // Length - 1 and never reaches Maximum inside the loop. For 4 concepts the bar shows
            // 0, 1, 2, 3.
            var index = 0;
            foreach (var concept in characterizationDialogContext.Concepts)
            {
                await Global.ActionAsync(() =>
                {
                    this.progress.Value = index;
                });
                index++;
                var accession = CacheObject.LoadAccession(concept.Code);
                // Loads the accessions returned by AccessionChildrenIds for each concept's
                // accession into the cache ahead of the screen opening. Concepts whose accession
                // is not found are skipped without error.
                if (accession != null)
                    CacheObject.LoadAccessions(AccessionChildrenIds(accession.Id, 0));
            }

            await Global.ActionAsync(() =>
            {
                this.progress.Title = "Adding parentals characteristics columns...";
                this.progress.IsIndeterminate = false;
                this.progress.Maximum = (decimal)characterizationDialogContext.Concepts.Length;
                this.progress.Value = 0;
            });
            // This loop only steps the progress bar and does no other work per concept.
            index = 0;
            foreach (var concept in characterizationDialogContext.Concepts)
            {
                await Global.ActionAsync(() =>
                {
                    this.progress.Value = index;
                });
                index++;
            }
            #endregion

            await Global.ActionAsync(() =>
            {
                this.progress.Title = "Adding fast scroll column...";
                this.progress.IsIndeterminate = false;
                this.progress.Maximum = (decimal)characterizationDialogContext.Concepts.Length;
                this.progress.Value = 0;
            });

            // With default data definitions on the trial, only those ids that are enabled Text
            // denominations are loaded; otherwise every enabled Text denomination is loaded. An
            // empty default set therefore loads no denomination columns, unlike a null set.
            var definitions = this.defaultDataDefinitions != null
                ? Task.Run(() => Global.LoadDenominationsAsync(this.defaultDataDefinitions.Where(x => Global.Denominations.Value.Any(y => y.DenominationId == x && y.Enabled && y.Type == DenominationType.Text)).ToArray()))
                : Task.Run(() => Global.LoadDenominationsAsync(Global.Denominations.Value.Where(x => x.Enabled && x.Type == DenominationType.Text).Select(x => x.DenominationId).ToArray()));

            // Outer await waits for the ContinueWith wrapper, which yields the inner Task produced
            // by invoking the async lambda; the second await waits for that inner work, so the
            // progress dialog is closed and the characterization screen opened only after all
            // denomination columns are added. With a single await the method would continue while
            // columns were still being appended.
            await await definitions.ContinueWith(t => new Func<Task>(async () =>
            {
                var category = default(Dornebex.Noah.Portable.NoahWebService.Denomination);
                try
                {
                    await Global.ActionAsync(() =>
                    {
                        this.progress.Title = "Adding denominations...";
                        this.progress.IsIndeterminate = false;
                        this.progress.Maximum = (decimal)characterizationDialogContext.Concepts.Length;
                        this.progress.Value = 0;
                    });
                    index = 0;
                    // Reads definitions.Result, which does not block here because the continuation
                    // runs only after the definitions task has finished. If that task faulted,
                    // Result throws inside the try and lands in the catch below.
                    foreach (var categoryLoaded in definitions.Result)
                    {
                        await Global.ActionAsync(() =>
                        {
                            this.progress.Value = index;
                        });
                        category = categoryLoaded.Value;

                        var customColumn = default(CharacterizationDialogCustomColumn);
                        // Only Text denominations become columns; any other type leaves
                        // customColumn null and is skipped by the check below.
                        if (category.Type == DenominationType.Text)
                        {
                            customColumn = category.AsDynamicColumnFactory(x => x.DenominationId, x => CacheObject.LoadDenominationDescriptionValues(x.DenominationId));
                        }

                        if (customColumn != null)
                        {
                            characterizationDialogContext.CustomColumns.Add(customColumn);
                        }

                        index++;
                    }
                }
                catch
                {
                    MessageBox.Show("Something went wrong." + Environment.NewLine + "Please restart the session and try again.");
                    // category holds the denomination being processed when the failure happened,
                    // so any column already added for it is removed by matching its DenominationId
                    // inside ColumnKey. If the failure came before the first item, category is
                    // still null and no columns are removed.
                    if (category != null)
                        characterizationDialogContext.CustomColumns = characterizationDialogContext.CustomColumns.Where(x => !x.ColumnKey.Contains(category.DenominationId.ToString())).ToList();
                    new Logging("DialogViewModel").Error("CreateCharacterizationAsync", "Error when creating characterization screen", null);
                }
            })());

            this.dialogfactory.Close(progress);

            await new CharacterizationDialog().InitializeAsync(characterizationDialogContext);
        }
#endif
    }
}
