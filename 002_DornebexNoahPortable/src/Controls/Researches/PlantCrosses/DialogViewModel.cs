using System;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Researches.PlantCrosses
{
    /// <summary>
    /// The plant crosses of a research phase: a research chosen by its code, one of its phases,
    /// and a row per cross (female × male plant), in the service's order or, by filial, grouped by
    /// the filial of the female's accession. The cross chosen is registered as an accession with
    /// the code and type typed in, and its fruits are listed and recorded. The service's calls run
    /// on the pool's threads; what the window shows changes on the UI thread.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        public static PlantCrossesMode[] Modes { get; } = (PlantCrossesMode[])Enum.GetValues(typeof(PlantCrossesMode));
        public static AccessionType[] AccessionTypes { get; } = (AccessionType[])Enum.GetValues(typeof(AccessionType));

        /// <summary>
        /// A cross as the list shows it: its number in the service's order, its plants as
        /// "accession #plant", and the code of the accession it was registered as.
        /// </summary>
        public class PlantCrossItem : BaseModel
        {
            private ResearchPlantCross cross;
            private string accessionCode;

            public PlantCrossItem(ResearchPlantCross cross)
            {
                this.cross = cross;
            }

            public ResearchPlantCross Cross
            {
                get { return cross; }
                set
                {
                    cross = value;
                    RaisePropertyChanged();
                }
            }

            public int Number { get; set; }
            public string Female { get; set; }
            public string Male { get; set; }

            /// <summary>
            /// The filial of the female's accession; by filial only.
            /// </summary>
            public int? Filial { get; set; }
            public string FilialLabel => Filial == null ? null : "F" + Filial;
            public bool FirstOfFilial { get; set; }

            public bool IsRegistered => Cross.IdAccession.HasValue;

            public string AccessionCode
            {
                get { return accessionCode; }
                set
                {
                    accessionCode = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string researchCode;
        private Research research;
        private ResearchPhase[] phases = new ResearchPhase[0];
        private ResearchPhase selectedPhase;
        private PlantCrossesMode mode;
        private PlantCrossItem[] items = new PlantCrossItem[0];
        private PlantCrossItem selectedItem;
        private ResearchPlantCrossFruit[] fruits = new ResearchPlantCrossFruit[0];
        private string accessionCode;
        private AccessionType accessionType = AccessionType.Seed;
        private bool isBusy;
        private string status;

        public DialogViewModel()
        {
            LoadResearchCommand = new SimpleCommand(o => !IsBusy && !string.IsNullOrWhiteSpace(ResearchCode), o => LoadResearch());
            LoadResearchCommand.AddPropertyDependency(nameof(IsBusy), this);
            LoadResearchCommand.AddPropertyDependency(nameof(ResearchCode), this);

            RegisterCommand = new SimpleCommand(o => !IsBusy && SelectedItem != null && !SelectedItem.IsRegistered && !string.IsNullOrWhiteSpace(AccessionCode), o => Register());
            RegisterCommand.AddPropertyDependency(nameof(IsBusy), this);
            RegisterCommand.AddPropertyDependency(nameof(SelectedItem), this);
            RegisterCommand.AddPropertyDependency(nameof(AccessionCode), this);

            AddFruitCommand = new SimpleCommand(o => !IsBusy && SelectedItem != null, o => AddFruit());
            AddFruitCommand.AddPropertyDependency(nameof(IsBusy), this);
            AddFruitCommand.AddPropertyDependency(nameof(SelectedItem), this);
        }

        public SimpleCommand LoadResearchCommand { get; }
        public SimpleCommand RegisterCommand { get; }
        public SimpleCommand AddFruitCommand { get; }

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
        public ResearchPhase[] Phases
        {
            get { return phases; }
            private set
            {
                phases = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Choosing a phase lists its crosses.
        /// </summary>
        public ResearchPhase SelectedPhase
        {
            get { return selectedPhase; }
            set
            {
                if (selectedPhase != value)
                {
                    selectedPhase = value;
                    RaisePropertyChanged();
                    LoadCrosses();
                }
            }
        }

        /// <summary>
        /// Changing the mode lists the phase's crosses again.
        /// </summary>
        public PlantCrossesMode Mode
        {
            get { return mode; }
            set
            {
                if (mode != value)
                {
                    mode = value;
                    RaisePropertyChanged();
                    LoadCrosses();
                }
            }
        }

        public PlantCrossItem[] Items
        {
            get { return items; }
            private set
            {
                items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The cross to register or to record fruits of; choosing one lists its fruits.
        /// </summary>
        public PlantCrossItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    RaisePropertyChanged();
                    LoadFruits();
                }
            }
        }

        public ResearchPlantCrossFruit[] Fruits
        {
            get { return fruits; }
            private set
            {
                fruits = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The code of the accession the chosen cross is registered as.
        /// </summary>
        public string AccessionCode
        {
            get { return accessionCode; }
            set
            {
                accessionCode = value;
                RaisePropertyChanged();
            }
        }

        public AccessionType AccessionType
        {
            get { return accessionType; }
            set
            {
                accessionType = value;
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
        /// What the last load or save came to, for the window's status line.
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
            Phases = new ResearchPhase[0];
            ResearchByCode.FindAsync(code, (found, foundPhases, error) =>
            {
                Status = error;
                if (error != null)
                    AddError(nameof(ResearchCode), error);
                Research = found;
                Phases = foundPhases;
                IsBusy = false;
            });
        }

        /// <summary>
        /// The crosses of the phase chosen, numbered in the service's order. By filial they are
        /// ordered by the filial of the female's accession (the service's order within each),
        /// a line opening each filial.
        /// </summary>
        private void LoadCrosses()
        {
            Items = new PlantCrossItem[0];
            SelectedItem = null;
            var phase = SelectedPhase;
            var mode = Mode;
            if (Research == null || phase == null)
                return;

            IsBusy = true;
            CacheObject.ListResearchPlantsCrossesAsync(phase.Id, (crosses, ex) =>
            {
                var rows = (crosses ?? new ResearchPlantCross[0]).Select((x, i) => NewItem(x, i + 1, mode)).ToArray();
                if (mode == PlantCrossesMode.ByFilial)
                {
                    rows = rows.OrderBy(x => x.Filial).ToArray();
                    for (int i = 0; i < rows.Length; i++)
                        rows[i].FirstOfFilial = i == 0 || rows[i - 1].Filial != rows[i].Filial;
                }
                Global.Action(() =>
                {
                    if (SelectedPhase == phase && Mode == mode)
                    {
                        Items = rows;
                        Status = crosses == null ? "The crosses could not be listed" + (ex == null ? "" : ": " + ex.Message) : $"{rows.Length} crosses";
                    }
                    IsBusy = false;
                });
            });
        }

        private static PlantCrossItem NewItem(ResearchPlantCross cross, int number, PlantCrossesMode mode)
        {
            var female = CacheObject.LoadResearchPlant(cross.IdResearchPlantFemale);
            return new PlantCrossItem(cross)
            {
                Number = number,
                Female = PlantLabel(female),
                Male = PlantLabel(CacheObject.LoadResearchPlant(cross.IdResearchPlantMale)),
                Filial = mode == PlantCrossesMode.ByFilial && female != null ? CacheObject.AccessionGetFilial(female.IdAccession) : (int?)null,
                AccessionCode = cross.IdAccession.HasValue ? CacheObject.LoadAccession(cross.IdAccession.Value)?.Code : null
            };
        }

        private static string PlantLabel(ResearchPlant plant)
        {
            return plant == null ? null : $"{(plant.Accession ?? CacheObject.LoadAccession(plant.IdAccession))?.Code} #{plant.Number}";
        }

        /// <summary>
        /// The fruits recorded of the cross chosen, each loaded through the cache.
        /// </summary>
        private void LoadFruits()
        {
            Fruits = new ResearchPlantCrossFruit[0];
            var row = SelectedItem;
            if (row == null)
                return;

            Global.ThreadPool.Enqueue(() =>
            {
                Guid[] ids;
                try
                {
                    ids = CacheObject.ListResearchPlantCrossFruits(row.Cross.Id);
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    Global.Action(() =>
                    {
                        if (SelectedItem == row)
                            Status = "The fruits could not be listed: " + ex.Message;
                    });
                    return;
                }
                var loaded = (ids ?? new Guid[0])
                    .Select(x => CacheObject.LoadResearchPlantCrossFruit(x))
                    .Where(x => x != null)
                    .ToArray();
                Global.Action(() =>
                {
                    if (SelectedItem == row)
                        Fruits = loaded;
                });
            });
        }

        /// <summary>
        /// Calls a save of the service; gives why it failed, or null.
        /// </summary>
        private static string Send(string job, Func<IWebService, bool> call)
        {
            try
            {
                return Global.CallAPI(call) ? null : "the service did not save it";
            }
            catch (Exception ex)
            {
                Global.Log("PlantCrosses", job, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// The service registers the cross as a new accession of the code and type typed in and
        /// gives its id. The cross and the phase's list are then the service's again: the cross
        /// is loaded anew, with its accession. A failure leaves the cross unregistered.
        /// </summary>
        private void Register()
        {
            var row = SelectedItem;
            var phase = SelectedPhase;
            var code = AccessionCode.Trim();
            var type = AccessionType;

            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                Guid idAccession = Guid.Empty;
                var error = Send("Register", x => x.SaveResearchPlantCross(out idAccession, row.Cross, code, type));
                ResearchPlantCross saved = null;
                if (error == null)
                {
                    Global.Cache.InvalidateDependency(row.Cross.Id.ToString("N"));
                    Global.Cache.InvalidateDependency(phase.Id.ToString("N") + ".PlantsCrossesChanged");
                    saved = CacheObject.LoadResearchPlantCross(row.Cross.Id) ?? row.Cross;
                    saved.IdAccession = idAccession;
                }

                Global.Action(() =>
                {
                    if (error == null)
                    {
                        row.Cross = saved;
                        row.AccessionCode = code;
                        AccessionCode = null;
                        Status = $"The cross {row.Female} × {row.Male} is the accession {code}";
                    }
                    else
                    {
                        Status = "The cross was not registered: " + error;
                    }
                    IsBusy = false;
                });
            });
        }

        /// <summary>
        /// Records a fruit of the cross chosen; the service gives its code. The cross's fruits
        /// are then listed anew.
        /// </summary>
        private void AddFruit()
        {
            var row = SelectedItem;

            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                string code = null;
                var error = Send("AddFruit", x => x.SaveResearchPlantCrossFruit(out code, new ResearchPlantCrossFruit { Id = Guid.NewGuid(), IsNew = true, IdResearchPlantCross = row.Cross.Id }));
                if (error == null)
                    Global.Cache.InvalidateDependency(row.Cross.Id.ToString("N"));

                Global.Action(() =>
                {
                    Status = error == null ? $"The fruit {code} was recorded" : "The fruit was not recorded: " + error;
                    IsBusy = false;
                    if (error == null && SelectedItem == row)
                        LoadFruits();
                });
            });
        }
    }
}
