using System;
using System.Windows;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchGermination
{
    /// <summary>
    /// Represents a research phase sample item combined with its package extraction.
    /// </summary>
    public class ResearchPhaseSampleItem : BaseModel
    {
        #region Private Fields

        private Guid id;
        private bool germinatedIsEnabled;
        private string positionLabel;
        private string accessionLabel;
        private string germinatedOriginal;
        private string plantsOriginal;
        private string germinated;
        private string extractedSeeds;
        private int germinatedIsChanged;
        private int plantsIsChanged;
        private NoahWebService.ResearchPhaseSample sample;
        private NoahWebService.PackageExtraction packageExtraction;
        private string plants;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResearchPhaseSampleItem"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="packageExtraction">The package extraction.</param>
        public ResearchPhaseSampleItem(DialogViewModel owner, NoahWebService.ResearchPhaseSample sample, NoahWebService.PackageExtraction packageExtraction)
        {
            // The owner argument is not stored. Sample and PackageExtraction are kept as passed,
            // and all count strings start as null.
            this.sample = sample;
            this.packageExtraction = packageExtraction;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [germinated is enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [germinated is enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool GerminatedIsEnabled
        {
            get
            {
                return this.germinatedIsEnabled;
            }

            set
            {
                if (this.germinatedIsEnabled != value)
                {
                    this.germinatedIsEnabled = value;
                    this.RaisePropertyChanged("GerminatedIsEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the position label.
        /// </summary>
        /// <value>
        /// The position label.
        /// </value>
        public string PositionLabel
        {
            get
            {
                return this.positionLabel;
            }

            set
            {
                if (this.positionLabel != value)
                {
                    this.positionLabel = value;
                    this.RaisePropertyChanged("PositionLabel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the accession label.
        /// </summary>
        /// <value>
        /// The accession label.
        /// </value>
        public string AccessionLabel
        {
            get
            {
                return this.accessionLabel;
            }

            set
            {
                if (this.accessionLabel != value)
                {
                    this.accessionLabel = value;
                    this.RaisePropertyChanged("AccessionLabel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the germinated original.
        /// </summary>
        /// <value>
        /// The germinated original.
        /// </value>
        public string GerminatedOriginal
        {
            get
            {
                return this.germinatedOriginal;
            }

            set
            {
                if (this.germinatedOriginal != value)
                {
                    this.germinatedOriginal = value;
                    // Recomputes the flag so that setting the baseline after the current value
                    // still gives the correct state.
                    this.UpdateGerminatedIsChanged();
                    this.RaisePropertyChanged("GerminatedOriginal");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plants original.
        /// </summary>
        /// <value>
        /// The plants original.
        /// </value>
        public string PlantsOriginal
        {
            get
            {
                return this.plantsOriginal;
            }

            set
            {
                if (this.plantsOriginal != value)
                {
                    this.plantsOriginal = value;
                    // Recomputes the flag so that setting the baseline after the current value
                    // still gives the correct state.
                    this.UpdatePlantsIsChanged();
                    this.RaisePropertyChanged("PlantsOriginal");
                }
            }
        }

        /// <summary>
        /// Gets or sets the germinated.
        /// </summary>
        /// <value>
        /// The germinated.
        /// </value>
        public string Germinated
        {
            get
            {
                return this.germinated;
            }

            set
            {
                if (this.germinated != value)
                {
                    // The field is stored before validation and the changed-flag update. This lets
                    // UpdateGerminatedIsChanged, and the Plants recheck it can trigger, see the
                    // new value.
                    this.germinated = value;
                    int count = 0;
                    // An empty value leaves count at 0 and passes every check below. Only a
                    // non-numeric string reaches the final error branch.
                    if (string.IsNullOrEmpty(value) || int.TryParse(value, out count))
                    {
                        if (count < 0)
                        {
                            this.AddError(nameof(Germinated), "Invalid value");
                        }
                        else if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(this.ExtractedSeeds) && int.TryParse(this.ExtractedSeeds, out int seeds) && seeds < count)
                        {
                            this.AddError(nameof(Germinated), "Invalid value");
                        }
                        else
                        {
                            this.RemoveError(nameof(Germinated));
                        }
                    }
                    else
                    {
                        this.AddError(nameof(Germinated), "Invalid value");
                    }

                    // This runs after validation, so the flag reflects the new value even when the
                    // value is invalid.
                    this.UpdateGerminatedIsChanged();
                    this.RaisePropertyChanged("Germinated");
                }
            }
        }

        /// <summary>
        /// Gets or sets the extracted seeds.
        /// </summary>
        /// <value>
        /// The extracted seeds.
        /// </value>
        public string ExtractedSeeds
        {
            get
            {
                return this.extractedSeeds;
            }

            set
            {
                if (this.extractedSeeds != value)
                {
                    this.extractedSeeds = value;
                    // Only numeric form is checked here. Changing ExtractedSeeds does not recheck
                    // an existing Germinated against the new count.
                    if (string.IsNullOrEmpty(value) || int.TryParse(value, out _))
                    {
                        this.RemoveError(nameof(ExtractedSeeds));
                    }
                    else
                    {
                        this.AddError(nameof(ExtractedSeeds), "Invalid value");
                    }

                    this.RaisePropertyChanged("ExtractedSeeds");
                }
            }
        }

        /// <summary>
        /// Gets or sets the germinated is changed.
        /// </summary>
        /// <value>
        /// The germinated is changed.
        /// </value>
        public int GerminatedIsChanged
        {
            get
            {
                return this.germinatedIsChanged;
            }

            set
            {
                if (this.germinatedIsChanged != value)
                {
                    this.germinatedIsChanged = value;
                    this.RaisePropertyChanged("GerminatedIsChanged");
                    // Reassigning Plants to itself re-runs its check against the Germinated value
                    // now stored. It runs only when the flag value actually changes, e.g. 0 to 2,
                    // not when it stays 2.
                    this.Plants = this.plants;
                }
            }
        }

        /// <summary>
        /// Gets or sets the plants is changed.
        /// </summary>
        /// <value>
        /// The plants is changed.
        /// </value>
        public int PlantsIsChanged
        {
            get
            {
                return this.plantsIsChanged;
            }

            set
            {
                if (this.plantsIsChanged != value)
                {
                    this.plantsIsChanged = value;
                    this.RaisePropertyChanged("PlantsIsChanged");
                }
            }
        }

        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        /// <value>
        /// The sample.
        /// </value>
        public NoahWebService.ResearchPhaseSample Sample
        {
            get
            {
                return this.sample;
            }

            set
            {
                if (this.sample != value)
                {
                    this.sample = value;
                    this.RaisePropertyChanged("Sample");
                }
            }
        }

        /// <summary>
        /// Gets or sets the package extraction.
        /// </summary>
        /// <value>
        /// The package extraction.
        /// </value>
        public NoahWebService.PackageExtraction PackageExtraction
        {
            get
            {
                return this.packageExtraction;
            }

            set
            {
                if (this.packageExtraction != value)
                {
                    this.packageExtraction = value;
                    this.RaisePropertyChanged("PackageExtraction");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plants.
        /// </summary>
        /// <value>
        /// The plants.
        /// </value>
        public string Plants
        {
            get
            {
                return this.plants;
            }

            set
            {
                // There is no equality check here, so assigning the same value still re-runs
                // validation; GerminatedIsChanged relies on this to recheck Plants against a new
                // Germinated.
                this.plants = value;
                int count = 0;
                // An empty value leaves count at 0, so it is checked like "0" and passes against any
                // Germinated.
                if (string.IsNullOrEmpty(value) || int.TryParse(value, out count))
                {
                    if (count >= 0)
                    {
                        // An empty or non-numeric Germinated leaves germinatedCount at 0. Then any
                        // positive plant count is an error, e.g. Germinated "" with Plants "1".
                        int.TryParse(this.Germinated, out int germinatedCount);
                        // Plants may not exceed Germinated. For example, Germinated "5" with
                        // Plants "6" is an error, while Plants "5" passes.
                        if (germinatedCount < count)
                        {
                            this.AddError(nameof(Plants), "Invalid value");
                        }
                        else
                        {
                            this.RemoveError(nameof(Plants));
                        }
                    }
                    else if (count < 0)
                    {
                        this.AddError(nameof(Plants), "Invalid value");
                    }
                    else
                    {
                        this.RemoveError(nameof(Plants));
                    }
                }
                else
                {
                    this.AddError(nameof(Plants), "Invalid value");
                }

                this.UpdatePlantsIsChanged();
                this.RaisePropertyChanged("Plants");
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Sets GerminatedIsChanged to 0 when Germinated equals GerminatedOriginal. It is 1 when
        /// they differ and no original existed, and 2 when they differ from a non-empty original.
        /// </summary>
        private void UpdateGerminatedIsChanged()
        {
            // Null and empty both count as having no original. The comparison below still tells
            // null apart from an empty string.
            if (string.IsNullOrEmpty(this.GerminatedOriginal))
            {
                this.GerminatedIsChanged = ((string.Compare(this.Germinated, this.GerminatedOriginal) != 0) ? 1 : 0);
            }
            else
            {
                this.GerminatedIsChanged = ((string.Compare(this.Germinated, this.GerminatedOriginal) != 0) ? 2 : 0);
            }
        }

        /// <summary>
        /// Uses the same 0/1/2 scheme as UpdateGerminatedIsChanged, applied to Plants and
        /// PlantsOriginal.
        /// </summary>
        private void UpdatePlantsIsChanged()
        {
            if (string.IsNullOrEmpty(this.PlantsOriginal))
            {
                this.PlantsIsChanged = ((string.Compare(this.Plants, this.PlantsOriginal) != 0) ? 1 : 0);
            }
            else
            {
                this.PlantsIsChanged = ((string.Compare(this.Plants, this.PlantsOriginal) != 0) ? 2 : 0);
            }
        }

        #endregion Private Methods
    }
}
