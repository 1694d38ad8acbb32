using System;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchGermination
{
    /// <summary>
    /// The germinations of a research phase: a research chosen by its code, one of its phases,
    /// and a row per sample of the phase whose germinated seeds and plants are typed in. The rows
    /// that changed are saved together. The service's calls run on the pool's threads; what the
    /// window shows changes on the UI thread.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        private string researchCode;
        private Research research;
        private ResearchPhase[] phases = new ResearchPhase[0];
        private ResearchPhase selectedPhase;
        private ResearchPhaseSampleItem[] items = new ResearchPhaseSampleItem[0];
        private bool isBusy;
        private string status;

        public DialogViewModel()
        {
            LoadResearchCommand = new SimpleCommand(o => !IsBusy && !string.IsNullOrWhiteSpace(ResearchCode), o => LoadResearch());
            LoadResearchCommand.AddPropertyDependency(nameof(IsBusy), this);
            LoadResearchCommand.AddPropertyDependency(nameof(ResearchCode), this);

            SaveCommand = new SimpleCommand(o => !IsBusy && Items.Any(IsChanged) && !Items.Any(x => x.HasErrors), o => Save());
            SaveCommand.AddPropertyDependency(nameof(IsBusy), this);
            SaveCommand.AddPropertyDependency(nameof(Items), this);
        }

        public SimpleCommand LoadResearchCommand { get; }
        public SimpleCommand SaveCommand { get; }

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
        /// Choosing a phase loads its samples.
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
                    LoadSamples();
                }
            }
        }

        public ResearchPhaseSampleItem[] Items
        {
            get { return items; }
            private set
            {
                items = value;
                // An edit can make the rows savable, or not.
                foreach (var item in items)
                    item.PropertyChanged += (s, e) => SaveCommand.RaiseCanExecuteChanged();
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

        private static bool IsChanged(ResearchPhaseSampleItem item)
        {
            return item.GerminatedIsChanged != 0 || item.PlantsIsChanged != 0;
        }

        private static int? ToNumber(string value)
        {
            return string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value);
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
        /// The samples of the phase chosen, in their order, each with the package extraction its
        /// seeds came from (what germinated cannot exceed).
        /// </summary>
        private void LoadSamples()
        {
            Items = new ResearchPhaseSampleItem[0];
            var research = Research;
            var phase = SelectedPhase;
            if (research == null || phase == null)
                return;

            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                var rows = (CacheObject.LoadResearchPhaseSamples(research.Id, phase.Id) ?? new ResearchPhaseSample[0])
                    .OrderBy(x => x.Position)
                    .Select(x => NewItem(x))
                    .ToArray();
                Global.Action(() =>
                {
                    if (SelectedPhase == phase)
                        Items = rows;
                    IsBusy = false;
                });
            });
        }

        private ResearchPhaseSampleItem NewItem(ResearchPhaseSample sample)
        {
            var extraction = sample.IdPackageExtraction.HasValue ? CacheObject.LoadPackageExtraction(sample.IdPackageExtraction.Value) : null;
            // The seeds extracted come first: germinated is checked against them.
            return new ResearchPhaseSampleItem(this, sample, extraction)
            {
                Id = sample.Id,
                PositionLabel = sample.Position.ToString(),
                AccessionLabel = CacheObject.LoadAccession(sample.IdAccession)?.Code,
                GerminatedIsEnabled = extraction != null,
                ExtractedSeeds = extraction == null ? null : ((int)extraction.Amount).ToString(),
                GerminatedOriginal = sample.Germinated?.ToString(),
                Germinated = sample.Germinated?.ToString(),
                PlantsOriginal = sample.Plants?.ToString(),
                Plants = sample.Plants?.ToString()
            };
        }

        /// <summary>
        /// Sends the changed rows' samples, as copies with the values typed in (a partial save:
        /// the phase's other samples stay as they are). Once saved, the values typed in become
        /// the rows' originals; a failure leaves the rows and the cached samples as they were.
        /// </summary>
        private void Save()
        {
            var phase = SelectedPhase;
            var changed = Items.Where(IsChanged).ToArray();
            var samples = changed.Select(x => new ResearchPhaseSample
            {
                Id = x.Sample.Id,
                IdAccession = x.Sample.IdAccession,
                IdPackageExtraction = x.Sample.IdPackageExtraction,
                Position = x.Sample.Position,
                Germinated = ToNumber(x.Germinated),
                Plants = ToNumber(x.Plants)
            }).ToArray();

            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                string error = null;
                try
                {
                    if (!Global.CallAPI(x => x.SaveResearchPhaseSamples(samples, true)))
                        error = "the service did not save them";
                }
                catch (Exception ex)
                {
                    Global.Log("ResearchGermination", "Save", ex.ToString());
                    error = ex.Message;
                }
                if (error == null)
                    Global.Cache.InvalidateDependency("ResearchPhaseSamples." + phase.Id.ToString("N"));

                Global.Action(() =>
                {
                    if (error == null)
                    {
                        for (int i = 0; i < changed.Length; i++)
                        {
                            changed[i].Sample = samples[i];
                            changed[i].GerminatedOriginal = changed[i].Germinated;
                            changed[i].PlantsOriginal = changed[i].Plants;
                        }
                        Status = $"{changed.Length} samples saved";
                    }
                    else
                    {
                        Status = "The samples were not saved: " + error;
                    }
                    IsBusy = false;
                });
            });
        }
    }
}
