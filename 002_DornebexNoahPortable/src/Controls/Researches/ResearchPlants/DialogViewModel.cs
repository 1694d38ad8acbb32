using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants
{
    /// <summary>
    /// The plants of a research phase: a research chosen by its code, one of its phases, and a
    /// row per plant, the plants of each accession together. A row sets its plant's selection
    /// state itself (ResearchPlantItem.State); from here a plant's accession, its accession's
    /// summary, its characterization and its files are opened. The service's calls run on the
    /// pool's threads; what the window shows changes on the UI thread.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        /// <summary>
        /// The label of a plain bulk selection; a labelled bulk takes the one typed in, and the
        /// last one typed is offered for the next.
        /// </summary>
        public static readonly string defaultLabelForBulk = "Bulk";
        public static string lastBulkLabel;

        /// <summary>
        /// The states a row can be set to (ResearchPlantItem.State).
        /// </summary>
        public static string[] States { get; } = { "Unselected", "Selected", "SelectedForBulk", "SelectedForBulkWithLabel", "Question", "Rejected" };

        /// <summary>
        /// A phase of the research, as the list of phases shows it.
        /// </summary>
        public class ResearchPhaseItem
        {
            public ResearchPhaseItem(ResearchPhase phase)
            {
                Phase = phase;
            }

            public ResearchPhase Phase { get; }
            public int Number => Phase.Number;
        }

        private string researchCode;
        private Research research;
        private ResearchPhaseItem[] phases = new ResearchPhaseItem[0];
        private ResearchPhaseItem selectedPhase;
        private ResearchPlantItem[] items = new ResearchPlantItem[0];
        private ResearchPlantItem summaryItem;
        private bool isBusy;
        private string status;

        public DialogViewModel()
        {
            LoadResearchCommand = new SimpleCommand(o => !IsBusy && !string.IsNullOrWhiteSpace(ResearchCode), o => LoadResearch());
            LoadResearchCommand.AddPropertyDependency(nameof(IsBusy), this);
            LoadResearchCommand.AddPropertyDependency(nameof(ResearchCode), this);

            // The rows' commands take the row as their parameter.
            OpenAccessionCommand = new SimpleCommand(o => (o as ResearchPlantItem)?.PlantAcessionCode != null, o => OpenAccession((ResearchPlantItem)o));
            ShowAccessionLineSummaryCommand = new SimpleCommand(o => (o as ResearchPlantItem)?.PlantAccessionId != null, o => SummaryItem = (ResearchPlantItem)o);
            ItemCharacterizeCommand = new SimpleCommand(o => (o as ResearchPlantItem)?.Plant?.CharacterizationGroup != null, o => Characterize((ResearchPlantItem)o));
            ChooseCommand = new SimpleCommand(o => o is ResearchPlantItem, o => ((ResearchPlantItem)o).IsSelected = !((ResearchPlantItem)o).IsSelected);
            OpenFilesCommand = new SimpleCommand(o => o is ResearchPlantItem, o => OpenFiles((ResearchPlantItem)o));
        }

        public SimpleCommand LoadResearchCommand { get; }
        public SimpleCommand OpenAccessionCommand { get; }
        public SimpleCommand ShowAccessionLineSummaryCommand { get; }
        public SimpleCommand ItemCharacterizeCommand { get; }
        public SimpleCommand ChooseCommand { get; }
        public SimpleCommand OpenFilesCommand { get; }

        /// <summary>
        /// The window: owner of the rows' messages and of the windows opened from here.
        /// </summary>
        public Window Window { get; set; }

        public string ResearchCode
        {
            get { return researchCode; }
            set
            {
                if (researchCode != value)
                {
                    researchCode = value;
                    RemoveError(nameof(ResearchCode));
                    RaisePropertyChanged();
                }
            }
        }

        public Research Research
        {
            get { return research; }
            private set
            {
                research = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The phases of the research, by number.
        /// </summary>
        public ResearchPhaseItem[] Phases
        {
            get { return phases; }
            private set
            {
                phases = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Choosing a phase loads its plants.
        /// </summary>
        public ResearchPhaseItem SelectedPhase
        {
            get { return selectedPhase; }
            set
            {
                if (selectedPhase != value)
                {
                    selectedPhase = value;
                    RaisePropertyChanged();
                    LoadPlants();
                }
            }
        }

        public ResearchPlantItem[] Items
        {
            get { return items; }
            private set
            {
                items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The row whose accession's summary the window shows.
        /// </summary>
        public ResearchPlantItem SummaryItem
        {
            get { return summaryItem; }
            private set
            {
                summaryItem = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                isBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// What the last load came to, for the window's status line.
        /// </summary>
        public string Status
        {
            get { return status; }
            private set
            {
                status = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A code that no research has is an error of ResearchCode.
        /// </summary>
        private void LoadResearch()
        {
            var code = ResearchCode.Trim();
            IsBusy = true;
            SelectedPhase = null;
            Research = null;
            Phases = new ResearchPhaseItem[0];
            ResearchByCode.FindAsync(code, (found, foundPhases, error) =>
            {
                Status = error;
                if (error != null)
                    AddError(nameof(ResearchCode), error);
                Research = found;
                Phases = foundPhases.Select(x => new ResearchPhaseItem(x)).ToArray();
                IsBusy = false;
            });
        }

        /// <summary>
        /// The plants of the phase chosen, the service's groups (an accession's plants) in their
        /// order. A plant's position label is its group's number and the plant's number (2.3: the
        /// third plant of the second accession); the accession's summary goes under its group's
        /// number. Once shown, the rows get their accessions' origin codes.
        /// </summary>
        private void LoadPlants()
        {
            Items = new ResearchPlantItem[0];
            SummaryItem = null;
            var research = Research;
            var phase = SelectedPhase;
            if (research == null || phase == null)
                return;

            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                Tuple<Guid, Guid[]>[] groups;
                try
                {
                    groups = CacheObject.ListResearchPlants(phase.Phase.Id) ?? new Tuple<Guid, Guid[]>[0];
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    Global.Action(() =>
                    {
                        if (SelectedPhase == phase)
                            Status = "The plants could not be listed: " + ex.Message;
                        IsBusy = false;
                    });
                    return;
                }
                var plants = new Dictionary<Guid, ResearchPlant>();
                foreach (var plant in CacheObject.LoadResearchPlants(groups.SelectMany(x => x.Item2).ToArray(), null))
                    plants[plant.Id] = plant;

                var rows = new List<ResearchPlantItem>();
                for (int g = 0; g < groups.Length; g++)
                {
                    bool first = true;
                    foreach (var id in groups[g].Item2)
                    {
                        if (!plants.TryGetValue(id, out var plant))
                            continue;
                        plant.Accession = plant.Accession ?? CacheObject.LoadAccession(plant.IdAccession);
                        rows.Add(new ResearchPlantItem(this, plant, rows.Count + 1, $"{g + 1}.{plant.Number}", first, research, phase)
                        {
                            Id = plant.Id,
                            CharacteristicsSummaryPositionLabel = (g + 1).ToString(),
                            FirstPlantOfAccession = first,
                            RowColor = g % 2
                        });
                        first = false;
                    }
                }
                Global.Action(() =>
                {
                    if (SelectedPhase == phase)
                    {
                        Items = rows.ToArray();
                        Status = $"{rows.Count} plants";
                        LoadOrigins(Items);
                    }
                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// Accessions of the same origins (the same parents) get the same letter: the first
        /// origins listed A, the next B …, so that sister lines are told apart at a glance. Rows
        /// that show no accession get none.
        /// </summary>
        private void LoadOrigins(ResearchPlantItem[] rows)
        {
            var shown = rows.Where(x => x.PlantAccessionId.HasValue).ToArray();
            var ids = shown.Select(x => x.PlantAccessionId.Value).Distinct().ToArray();
            if (ids.Length == 0)
                return;

            CacheObject.ListAccessionsOriginsSorted(ids, (origins, ex) => Global.Action(() =>
            {
                if (origins == null || Items != rows)
                    return;
                var byAccession = new Dictionary<Guid, string>();
                foreach (var origin in origins)
                    byAccession[origin.Item1] = origin.Item2;
                AlreadyExistsInListNamesConverter.ResetDictionary();
                foreach (var row in shown)
                    row.OriginInfo = byAccession.TryGetValue(row.PlantAccessionId.Value, out var sorted) ? AlreadyExistsInListNamesConverter.Convert(sorted) : null;
            }));
        }

        private void OpenAccession(ResearchPlantItem row)
        {
            var dialog = new Accessions.Dialog { Owner = Window };
            RoutedEventHandler loaded = null;
            loaded = (o, e) =>
            {
                // Once: the accession loads when the window shows.
                dialog.Loaded -= loaded;
                dialog.ViewModel.AccessionToLoad = row.PlantAcessionCode;
                if (dialog.ViewModel.LoadAccessionCommand.CanExecute(null))
                    dialog.ViewModel.LoadAccessionCommand.Execute(null);
            };
            dialog.Loaded += loaded;
            dialog.Show();
        }

        /// <summary>
        /// The characterization editor on the research's data definitions, a row for the plant and
        /// for every plant chosen with it, in the list's order. Each row of the editor keeps its
        /// plant's row: the editor moves by accession through it, and the row goes with the
        /// editor's work (its changes, offline).
        /// </summary>
        private void Characterize(ResearchPlantItem row)
        {
            var rows = Items.Where(x => (x == row || x.IsSelected) && x.Plant.CharacterizationGroup != null);
            var viewModel = new CharacterizationDialogViewModel
            {
                WindowTitle = $"Research {Research.Code}, phase {SelectedPhase.Number}",
                NameForOfflineWork = $"{Research.Code} {SelectedPhase.Number}",
                ObjectCode = Research.Code,
                IdDataDefinitions = Research.DataDefinitions.Select(x => x.IdDataDefinition).ToArray(),
                Concepts = rows.Select(x => new CharacterizationDialogViewModel.CharacterizationConcept
                {
                    CharacterizationGroup = x.Plant.CharacterizationGroup,
                    Name = $"{x.PositionLabel} {x.PlantAcessionCode ?? x.ResearchLabel}",
                    Accession = x.PlantAccession,
                    ResearchPlantItem = x,
                    CustomColumnDataContext = new List<object> { x },
                    RowColor = x.RowColor,
                    FileBrowser = new CharacterizationDialogViewModel.CharacterizationConceptFileBrowser
                    {
                        ObjectType = FileBrowser.ObjectType.ResearchPlant,
                        IdObject = x.Plant.Id,
                        Title = $"Files of plant {x.PositionLabel} of research {Research.Code}",
                        Root = Research.Code
                    }
                }).ToArray()
            };
            new CharacterizationDialog(viewModel, Window).InitializeAsync(viewModel);
        }

        private void OpenFiles(ResearchPlantItem row)
        {
            var dialog = new FileBrowser.Dialog(
                FileBrowser.ObjectType.ResearchPlant,
                row.Plant.Id,
                $"Files of plant {row.PositionLabel} of research {Research.Code}",
                Research.Code)
            { Owner = Window };
            dialog.Show();
        }
    }
}
