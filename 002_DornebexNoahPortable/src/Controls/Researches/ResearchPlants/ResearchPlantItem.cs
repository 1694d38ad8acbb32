/*
 * Holds one research plant as a bindable row: the constructor copies display fields from a
 * ResearchPlant and borrows the owning dialog's commands and window. Assigning a new State string
 * starts StateChanged, which works on a copy of Plant in a queued background action. It asks the
 * user to confirm and then saves the new state, either through the web API or, when IdOfflineWork
 * has a value, as a record appended to OfflineSaveData with selection numbers worked out locally.
 * Only a save that returns the requested state is copied back into Plant. A refusal or cancel
 * restores State from Plant after one second, and SaveOffline later writes the queued records to
 * the offline database and clears the change flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Researches.PlantCrosses;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Researches.ResearchPlants
{
    /// <summary>
    /// With opt-in serialization only members marked [JsonProperty] are written and read by
    /// Newtonsoft.Json; the [JsonIgnore] members (commands, window, offline queue, selection flag)
    /// are runtime state and come back empty after deserialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ResearchPlantItem : BaseModel, ISelectable, CharacterizationOfflineDatabase.IOfflineWorkSave, ICharacterizationDialogCustomDataContextIsChanged
    {
        string researchLabel;
        Guid id;
        ResearchPlant plant;
        string characteristicsSummaryPositionLabel;
        string positionLabel;
        List<string> accessionSummaryWords;
        List<string> plantSummaryWords;
        int position;
        bool isSelected;
        /// <summary>
        /// Backs PlantAcessionCode, which is filled only by the constructor's non-population branch
        /// and is not serialized.
        /// </summary>
        string plantAcessionCode;
        int? plantNumber;
        string plantAccessionFilialLabel;
        Guid? plantAccessionId;
        string state;
        string originInfo;
        bool firstPlant;
        Window window;
        SimpleCommand openAccessionCommand;
        SimpleCommand showAccessionLineSummaryCommand;
        SimpleCommand itemCharacterizeCommand;
        SimpleCommand chooseCommand;
        Accession plantAccession;
        /// <summary>
        /// When this has a value the item is in offline mode: StateChanged skips the server lookup
        /// and save and queues records in offlineSaveData instead.
        /// </summary>
        long? idOfflineWork;
        /// <summary>
        /// Pending offline selection changes, in the order they were made; SaveOffline writes them
        /// out and sets this back to null.
        /// </summary>
        List<OfflineWorkResearchSelectionSaveData> offlineSaveData;

        [JsonProperty]
        public string ResearchLabel
        {
            get { return this.researchLabel; }
            set
            {
                // The equality guard means assigning the same label raises no PropertyChanged; the
                // same pattern is used by the other guarded setters below.
                if (this.researchLabel != value)
                {
                    this.researchLabel = value;
                    RaisePropertyChanged("ResearchLabel");
                }
            }
        }

        [JsonProperty]
        public Guid Id
        {
            get { return this.id; }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    RaisePropertyChanged("Id");
                }

            }
        }

        [JsonProperty]
        public ResearchPlant Plant
        {
            get { return this.plant; }
            set
            {
                // No equality guard here, so assigning the same instance still raises both
                // Changing and Changed; StateChanged relies on raising "Plant" by name after
                // copying a saved result into the existing object.
                RaisePropertyChanging("Plant");
                this.plant = value;
                RaisePropertyChanged("Plant");
            }
        }

        [JsonProperty]
        public string CharacteristicsSummaryPositionLabel
        {
            get { return this.characteristicsSummaryPositionLabel; }
            set
            {
                RaisePropertyChanging("CharacteristicsSummaryPositionLabel");
                this.characteristicsSummaryPositionLabel = value;
                RaisePropertyChanged("CharacteristicsSummaryPositionLabel");
            }
        }

        [JsonProperty]
        public string PositionLabel
        {
            get { return this.positionLabel; }
            set
            {
                // Unguarded: every assignment notifies, even with an unchanged value.
                this.positionLabel = value;
                RaisePropertyChanged("PositionLabel");
            }
        }

        [JsonProperty]
        public List<string> AccessionSummaryWords
        {
            get { return this.accessionSummaryWords; }
            set
            {
                this.accessionSummaryWords = value;
                RaisePropertyChanged("AccessionSummaryWords");
            }
        }

        [JsonProperty]
        public List<string> PlantSummaryWords
        {
            get { return this.plantSummaryWords; }
            set
            {
                this.plantSummaryWords = value;
                RaisePropertyChanged("PlantSummaryWords");
            }
        }

        [JsonProperty]
        public int Position
        {
            get { return this.position; }
            set
            {
                this.position = value;
                RaisePropertyChanged("Position");
            }
        }

        /// <summary>
        /// Selection in the grid is not persisted, so a deserialized item starts unselected.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        [JsonIgnore]
        public string PlantAcessionCode
        {
            get { return this.plantAcessionCode; }
            set
            {
                this.plantAcessionCode = value;
                RaisePropertyChanged("PlantAcessionCode");
            }
        }

        [JsonIgnore]
        public int? PlantNumber
        {
            get { return this.plantNumber; }
            set
            {
                this.plantNumber = value;
                RaisePropertyChanged("PlantNumber");
            }
        }

        [JsonIgnore]
        public string PlantAccessionFilialLabel
        {
            get { return this.plantAccessionFilialLabel; }
            set
            {
                this.plantAccessionFilialLabel = value;
                RaisePropertyChanged("PlantAccessionFilialLabel");
            }
        }

        [JsonIgnore]
        public Guid? PlantAccessionId
        {
            get { return this.plantAccessionId; }
            set
            {
                this.plantAccessionId = value;
                RaisePropertyChanged("PlantAccessionId");
            }
        }

        /// <summary>
        /// Holds a state name rather than the enum: either a ResearchPlantState name or one of the
        /// two bulk names produced by GetStateName, and StateChanged's switch matches on these
        /// exact strings.
        /// </summary>
        [JsonProperty]
        public string State
        {
            get { return this.state; }
            set
            {
                // Assigning the value already held does nothing, which is what lets Reset and the
                // error path restore State without starting another save.
                if (this.state != value)
                {
                    // The field is written before StateChanged runs because StateChanged reads
                    // this.State to decide what to save.
                    this.state = value;

                    // StateChanged is skipped whenever Global.SetMethodCalledByNewtonsoftJson
                    // returns true, so such assignments only update the field and notify.
                    if (!Global.SetMethodCalledByNewtonsoftJson())
                    {
                        StateChanged();
                    }

                    RaisePropertyChanged("State");
                }
            }
        }

        int rowColor = 0;
        [JsonIgnore]
        public int RowColor
        {
            get { return this.rowColor; }
            set
            {
                if (this.rowColor != value)
                {
                    this.rowColor = value;
                    RaisePropertyChanged("RowColor");
                }
            }
        }

        bool firstPlantOfAccession = false;
        [JsonIgnore]
        public bool FirstPlantOfAccession
        {
            get { return this.firstPlantOfAccession; }
            set
            {
                if (this.firstPlantOfAccession != value)
                {
                    this.firstPlantOfAccession = value;
                    RaisePropertyChanged("FirstPlantOfAccession");
                }
            }
        }

        [JsonIgnore]
        public string OriginInfo
        {
            get { return this.originInfo; }
            set
            {
                this.originInfo = value;
                RaisePropertyChanged("OriginInfo");
            }
        }

        [JsonIgnore]
        public bool FirstPlant
        {
            get { return this.firstPlant; }
            set
            {
                if (this.firstPlant != value)
                {
                    this.firstPlant = value;
                    RaisePropertyChanged("FirstPlant");
                }
            }
        }

        [JsonIgnore]
        public Window Window
        {
            get { return this.window; }
            set
            {
                if (this.window != value)
                {
                    this.window = value;
                    RaisePropertyChanged("Window");
                }
            }
        }

        [JsonIgnore]
        public SimpleCommand OpenAccessionCommand
        {
            get { return this.openAccessionCommand; }
            set
            {
                if (this.openAccessionCommand != value)
                {
                    this.openAccessionCommand = value;
                    RaisePropertyChanged("OpenAccessionCommand");
                }
            }
        }

        [JsonIgnore]
        public SimpleCommand ShowAccessionLineSummaryCommand
        {
            get { return this.showAccessionLineSummaryCommand; }
            set
            {
                if (this.showAccessionLineSummaryCommand != value)
                {
                    this.showAccessionLineSummaryCommand = value;
                    RaisePropertyChanged("ShowAccessionLineSummaryCommand");
                }
            }
        }

        [JsonIgnore]
        public SimpleCommand ItemCharacterizeCommand
        {
            get { return this.itemCharacterizeCommand; }
            set
            {
                if (this.itemCharacterizeCommand != value)
                {
                    this.itemCharacterizeCommand = value;
                    RaisePropertyChanged("ItemCharacterizeCommand");
                }
            }
        }

        [JsonIgnore]
        public SimpleCommand ChooseCommand
        {
            get { return this.chooseCommand; }
            set
            {
                if (this.chooseCommand != value)
                {
                    this.chooseCommand = value;
                    RaisePropertyChanged("ChooseCommand");
                }
            }
        }

        [JsonProperty]
        public Accession PlantAccession
        {
            get { return this.plantAccession; }
            set
            {
                RaisePropertyChanging("PlantAccession");
                this.plantAccession = value;
                RaisePropertyChanged("PlantAccession");
            }
        }

        [JsonIgnore]
        public long? IdOfflineWork
        {
            get { return this.idOfflineWork; }
            set
            {
                if (this.idOfflineWork != value)
                {
                    this.idOfflineWork = value;
                    RaisePropertyChanged("IdOfflineWork");
                }
            }
        }

        [JsonIgnore]
        public List<OfflineWorkResearchSelectionSaveData> OfflineSaveData
        {
            get { return this.offlineSaveData; }
            set
            {
                if (this.offlineSaveData != value)
                {
                    this.offlineSaveData = value;
                    RaisePropertyChanged("OfflineSaveData");
                }
            }
        }

        /// <summary>
        /// Supplied by the owner: given an accession id it returns that accession's plants, whose
        /// SelectionNumber values GetNextSelectionNumber and GetNextBulkSelectionNumber scan. It
        /// must be set before an offline selection reaches them; otherwise the exception is caught
        /// in StateChanged and the row is flagged instead.
        /// </summary>
        [JsonIgnore]
        public Func<Guid, IEnumerable<ResearchPlant>> OfflineGetCurrentSelectionNumbers { get; set; }

        bool isChanged;
        /// <summary>
        /// Explicit interface member, so it is reached only through a cast to the interface; it is
        /// set to true by each offline state change and back to false by SaveOffline, and is still
        /// serialized because of [JsonProperty].
        /// </summary>
        [JsonProperty]
        bool ICharacterizationDialogCustomDataContextIsChanged.IsChanged
        {
            get { return this.isChanged; }
            set
            {
                if (this.isChanged != value)
                {
                    this.isChanged = value;
                    RaisePropertyChanged("IsChanged");
                }
            }
        }

        /// <summary>
        /// The characterization row this item belongs to; an offline save into a selected state
        /// reads its DialogViewModel.CustomData and Data to autofill values, so it must be set
        /// before that path runs.
        /// </summary>
        Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationItem row;
        [JsonIgnore]
        Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationItem ICharacterizationDialogCustomDataContextIsChanged.Row
        {
            get { return this.row; }
            set
            {
                if (this.row != value)
                {
                    this.row = value;
                    RaisePropertyChanged("Row");
                }
            }
        }

        /// <summary>
        /// Parameterless constructor, used where an item is built without an owner, for example
        /// when Newtonsoft.Json creates it; the commands, window and plant stay null until
        /// assigned.
        /// </summary>
        public ResearchPlantItem()
        {
        }

        /// <summary>
        /// Builds a row from a ResearchPlant; owner supplies the shared commands and window, and
        /// research and phase decide which label fields are filled.
        /// </summary>
        public ResearchPlantItem(DialogViewModel owner, ResearchPlant plant, int position, string positionLabel, bool firstPlant, Research research, DialogViewModel.ResearchPhaseItem phase)
        {
            // In the first phase of a population research the row is labelled with the research
            // code, and the accession code, number, filial label and id stay null.
            if (research.Objective == ResearchObjective.Population && phase.Number == 1)
            {
                this.ResearchLabel = research.Code;
                this.FirstPlant = false;
            }
            else
            {
                this.PlantAccessionId = plant.IdAccession;
                this.PlantAcessionCode = plant.Accession.Code;
                this.PlantNumber = plant.Number;
                this.PlantAccessionFilialLabel = plant.Accession.FilialLabel;
                this.OriginInfo = this.originInfo;
                this.FirstPlant = firstPlant;
            }
            this.Plant = plant;
            this.PlantAccession = plant.Accession;
            this.Position = position;
            this.PositionLabel = positionLabel;
            // The field is set directly instead of through State, so building a row never runs
            // StateChanged or starts a save.
            this.state = GetStateName(this.Plant.State, this.Plant.SelectionNumber, this.Plant.SelectionLabel);
            // The commands belong to the owner and are shared by every row it builds; they are
            // assigned to the fields, so no change notification is raised for them here.
            openAccessionCommand = owner?.OpenAccessionCommand;
            showAccessionLineSummaryCommand = owner?.ShowAccessionLineSummaryCommand;
            itemCharacterizeCommand = owner?.ItemCharacterizeCommand;
            chooseCommand = owner?.ChooseCommand;
            this.Window = owner.Window;
        }

        /// <summary>
        /// Maps the stored plant state to the name used in State. A Selected plant with a negative
        /// selection number is a bulk selection, split by its label. Examples: (Selected, -3, null
        /// or "Bulk") gives "SelectedForBulk"; (Selected, -3, "A") gives
        /// "SelectedForBulkWithLabel"; (Selected, 5, any) and (Selected, null, any) give
        /// "Selected", since null counts as 0; any other state gives its enum name.
        /// </summary>
        public static string GetStateName(ResearchPlantState state, int? selectionNumber, string selectionLabel)
        {
            if (state == ResearchPlantState.Selected && (selectionNumber ?? 0) < 0)
            {
                return string.IsNullOrEmpty(selectionLabel) || selectionLabel == "Bulk" ? "SelectedForBulk" : "SelectedForBulkWithLabel";
            }
            else
            {
                return state.ToString();
            }
        }

        /// <summary>
        /// Starts a save when State differs from the name derived from Plant. When they match, as
        /// after Reset or the error path restores State, nothing is queued, which ends the cycle.
        /// </summary>
        private void StateChanged()
        {
            if (this.State != GetStateName(this.Plant.State, this.Plant.SelectionNumber, this.Plant.SelectionLabel))
            {
                // The work runs later on Global.ThreadPool's queue, so State is already changed
                // and notified before the save or its refusal is known.
                Global.ThreadPool.Enqueue(new Action(() =>
                {
                    // Changes go into a copy so Plant keeps the stored values until a save
                    // succeeds; every refusal path resets State from the untouched Plant.
                    ResearchPlant copy = new ResearchPlant();
                    Global.CopyProperties(this.Plant, copy, false, null);
                    switch (this.State)
                    {
                        // Each case sets State, SelectionNumber and SelectionLabel together.
                        // int.MaxValue and int.MinValue mark a plain or bulk selection still
                        // waiting for a number; the offline branch replaces them with real
                        // numbers, and online they are sent to SaveResearchPlant as set.
                        case "Unselected":
                            copy.State = ResearchPlantState.Unselected;
                            copy.SelectionNumber = null;
                            copy.SelectionLabel = null;
                            break;
                        case "Selected":
                            copy.State = ResearchPlantState.Selected;
                            copy.SelectionNumber = int.MaxValue;
                            copy.SelectionLabel = null;
                            break;
                        case "Question":
                            copy.State = ResearchPlantState.Question;
                            copy.SelectionNumber = null;
                            copy.SelectionLabel = null;
                            break;
                        case "SelectedForBulk":
                            copy.State = ResearchPlantState.Selected;
                            copy.SelectionNumber = int.MinValue;
                            copy.SelectionLabel = DialogViewModel.defaultLabelForBulk;
                            break;
                        case "SelectedForBulkWithLabel":
                            copy.State = ResearchPlantState.Selected;
                            copy.SelectionNumber = int.MinValue;
                            string labelText;
                            // The prompt starts from the last label entered on any row, since
                            // lastBulkLabel is static on DialogViewModel, and an accepted label
                            // becomes the next default. Cancelling resets the row and saves
                            // nothing.
                            if (NoahInputBox.Show(out labelText, "Set the LBulk label", DialogViewModel.lastBulkLabel, owner: Window) == NoahInputBox.TypeButton.Ok)
                            {
                                DialogViewModel.lastBulkLabel = labelText;
                                copy.SelectionLabel = labelText;
                            }
                            else
                            {
                                Reset();
                                return;
                            }
                            break;
                        case "Rejected":
                            copy.State = ResearchPlantState.Rejected;
                            copy.SelectionNumber = null;
                            copy.SelectionLabel = null;
                            break;
                    }
                    // Only asked online. Offline, idAccession is always null, so the "new
                    // selection accession" checks below never trigger offline. A failed call
                    // (no server) gives null too, and the save below then fails into its error
                    // path; the server's refusal is shown and the state reset.
                    Guid? idAccession;
                    if (!this.IdOfflineWork.HasValue)
                    {
                        try
                        {
                            // A FaultException is shown to the user and the row is reset. The
                            // result is used below to guard plants that already have a new
                            // selection accession.
                            idAccession = Global.CallAPI<Guid?>(x => x.GetResearchPlantCrossIdAccession(this.Plant.Id), true);
                        }
                        catch (System.ServiceModel.FaultException ex)
                        {
                            NoahMessageBox.Show(ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                            Reset();
                            return;
                        }
                    }
                    else
                        idAccession = null;

                    // Any move of a stored Selected plant to Unselected or Rejected first needs a
                    // Yes; No or Cancel resets.
                    if (this.Plant.State == ResearchPlantState.Selected && (this.State == "Unselected" || this.State == "Rejected"))
                    {
                        if (NoahMessageBox.Show("Are you sure you want to unselect the plant?",
                            NoahMessageBox.TypeButton.YesNoCancel,
                            NoahMessageBox.TypeIcon.Warning) != NoahMessageBox.TypeButton.Yes)
                        {
                            Reset();
                            return;
                        }

                        // With a new selection accession, Unselected is refused outright and only
                        // Rejected can go ahead, after the two further confirmations below.
                        if (this.State == "Unselected" && idAccession != null)
                        {
                            NoahMessageBox.Show("The plant has a new selection accession. If you want to uncatalog change to (X)Rejected",
                                NoahMessageBox.TypeButton.Ok,
                                NoahMessageBox.TypeIcon.Error);
                            Reset();
                            return;
                        }
                    }
                    // Rejecting a selected plant that has a new selection accession needs two Yes
                    // answers in a row, after the first unselect confirmation.
                    if (this.Plant.State == ResearchPlantState.Selected && idAccession != null && this.State == "Rejected")
                    {
                        if (NoahMessageBox.Show("The plant has a new selection accession. Are you sure you want to uncatalog the new selection and reject the plant?",
                            NoahMessageBox.TypeButton.YesNoCancel,
                            NoahMessageBox.TypeIcon.Warning) != NoahMessageBox.TypeButton.Yes)
                        {
                            Reset();
                            return;
                        }

                        if (NoahMessageBox.Show("ARE YOU REALLY SURE? The plant has a new selection accession. Are you sure you want to uncatalog the new selection and reject the plant?",
                            NoahMessageBox.TypeButton.YesNoCancel,
                            NoahMessageBox.TypeIcon.Warning) != NoahMessageBox.TypeButton.Yes)
                        {
                            Reset();
                            return;
                        }
                    }

                    // When a Selected plant moves between Selected and the bulk states, the save
                    // below is skipped. The row is flagged "Not allowed" and then recomputed from
                    // Plant.
                    bool error = false;
                    // Because the test uses the stored Plant.State, a plant stored as Unselected,
                    // Question or Rejected can still move to any of the three selected names.
                    if (this.Plant.State == ResearchPlantState.Selected && (this.State == "Selected" || this.State == "SelectedForBulk" || this.State == "SelectedForBulkWithLabel"))
                    {
                        error = true;
                    }

                    if (!error)
                    try
                    {
                        ResearchPlant saved = null;
                        // The prefix comes from the repetition label only for Selected states: a
                        // repetition label "B" gives the prefix "B'", and any other state or an
                        // empty label clears it.
                        if (copy.State == ResearchPlantState.Selected && !string.IsNullOrEmpty(copy.SelectionRepetitionLabel))
                        {
                            copy.SelectionNumberPrefix = copy.SelectionRepetitionLabel + "'";
                        }
                        else
                        {
                            copy.SelectionNumberPrefix = null;
                        }

                        if (!this.IdOfflineWork.HasValue)
                        {
                            // Online the server's returned plant becomes saved; the state
                            // comparison below decides whether it took the change.
                            saved = Global.CallAPI(x => x.SaveResearchPlant(copy));
                        }
                        else
                        {
                            // Created on first use and set back to null by SaveOffline, so a new
                            // list starts after each flush.
                            if (this.OfflineSaveData == null)
                                this.OfflineSaveData = new List<OfflineWorkResearchSelectionSaveData>();

                            // Replaces the placeholder numbers with local ones: the plain
                            // selection placeholder gets the next positive number, the bulk one
                            // the next negative number for its label.
                            if (copy.SelectionNumber == int.MaxValue)
                            {
                                copy.SelectionNumber = GetNextSelectionNumber();
                            }
                            else if (copy.SelectionNumber == int.MinValue)
                            {
                                copy.SelectionNumber = GetNextBulkSelectionNumber(copy.SelectionLabel);
                            }

                            // Each change is queued as its own record with a UTC timestamp, so
                            // several changes to the same plant before SaveOffline are all
                            // written, in order.
                            this.OfflineSaveData.Add(new OfflineWorkResearchSelectionSaveData()
                            {
                                IdResearchPlant = copy.Id,
                                State = copy.State,
                                SelectionNumber = copy.SelectionNumber,
                                SelectionNumberPrefix = copy.SelectionNumberPrefix,
                                SelectionLabel = copy.SelectionLabel,
                                CreatedAt = DateTime.UtcNow
                            });

                            ((ICharacterizationDialogCustomDataContextIsChanged)this).IsChanged = true;
                            // Offline the copy counts as saved, so the state check below always
                            // passes and Plant takes the new values.
                            saved = copy;

                            if (copy.State == ResearchPlantState.Selected)
                            {
                                // The N format writes the accession Guid as 32 hex digits without
                                // hyphens; the row's DialogViewModel must have stored the
                                // accession's selection data under this exact key.
                                string selectionDataKey = $"{this.Plant.IdAccession:N}_SelectionData";
                                CharacterizationDialogViewModel.CharacterizationItem characterizationItem = ((ICharacterizationDialogCustomDataContextIsChanged)this).Row;
                                // Nothing is autofilled unless the custom data holds a
                                // CharacterizationDataValue array under the key.
                                if (characterizationItem.DialogViewModel.CustomData.TryGetValue(selectionDataKey, out var d) && d is Noah.Portable.NoahWebService.CharacterizationDataValue[] selectionData)
                                {
                                    foreach (var data in selectionData)
                                    {
                                        var item = characterizationItem.Data.FirstOrDefault(x => x.DataDefinition.Id == data.IdDataDefinition);
                                        // A value is copied only into an item that allows autofill
                                        // on selection, has no current value or an empty string,
                                        // and has IsChanged equal to 0, so values the user has
                                        // entered or changed are never overwritten.
                                        if (item != null && !item.DataDefinition.CompanyData.NotAutofillSelection && (item.CurrentValue == null || string.IsNullOrEmpty(item.CurrentValue as string)) && item.IsChanged == 0)
                                        {
                                            item.CurrentValue = data.UIValue;
                                            item.AdditionalNotes = data.AdditionalNote;
                                            item.IsSegregate = data.IsSegregate;
                                            // The Old values are set equal to the new ones and
                                            // IsChanged is reset to 0, so the inherited value does
                                            // not show as a user edit.
                                            item.OldValue = item.CurrentValue;
                                            item.OldIsSegregate = item.IsSegregate;
                                            item.OldMode = item.Mode = CharacterizationDataValueMode.Inherited;
                                            item.IsChanged = 0;
                                        }
                                    }
                                }
                            }
                        }

                        // A save counts only when the returned plant has the requested state; a
                        // null result or a different state is treated as a refusal. On success the
                        // values are copied into the existing Plant through Global.Action and
                        // "Plant" is raised, so bindings to that same instance refresh.
                        if (saved != null && saved.State == copy.State)
                        {
                            Global.Action(new Action(() =>
                            {
                                Global.CopyProperties(saved, this.Plant);
                                RaisePropertyChanged("Plant");
                            }));
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    catch (Exception)
                    {
                        error = true;
                    }

                    // On any refusal the State field is marked with a "Not allowed" error; after
                    // 1000 ms the error is removed and State is rebuilt from Plant, which matches
                    // Plant, so StateChanged does not save again.
                    if (error)
                    {
                        Global.Action(new Action(() =>
                        {
                            AddError("State", "Not allowed");
                        }));
                        Global.JobSchedule.AddDispatcher(1000, new Action(() =>
                        {
                            RemoveError("State");
                            State = GetStateName(this.Plant.State, this.Plant.SelectionNumber, this.Plant.SelectionLabel);
                        }));
                    }
                }));
            }
        }

        /// <summary>
        /// A plant that already has a number keeps it. Otherwise it takes one above the highest
        /// positive number among the accession's plants: numbers 1, 3, -2 and null give 4, and with
        /// no positive numbers the result is 1.
        /// </summary>
        private int GetNextSelectionNumber()
        {
            if (Plant.SelectionNumber != null)
            {
                return Plant.SelectionNumber.Value;
            }
            else
            {
                int lastSelectionNumber = 0;
                foreach (var rp in OfflineGetCurrentSelectionNumbers.Invoke(Plant.IdAccession))
                {
                    if (rp.SelectionNumber != null && rp.SelectionNumber > 0 && rp.SelectionNumber > lastSelectionNumber)
                    {
                        lastSelectionNumber = rp.SelectionNumber.Value;
                    }
                }

                return lastSelectionNumber + 1;
            }
        }

        /// <summary>
        /// A plant that already has a number keeps it. Otherwise it takes one below the lowest
        /// negative number among plants with the same bulk label; null and empty labels count as
        /// equal. For label "A" with plants -1 "A", -3 "B" and -2 "A", the lowest match is -2 and
        /// the result is -3; with no match it is -1.
        /// </summary>
        private int GetNextBulkSelectionNumber(string selectionLabel)
        {
            if (Plant.SelectionNumber != null)
            {
                return Plant.SelectionNumber.Value;
            }
            else
            {
                int lastSelectionNumber = 0;
                foreach (var rp in OfflineGetCurrentSelectionNumbers.Invoke(Plant.IdAccession))
                {
                    if (rp.SelectionNumber != null && rp.SelectionNumber < 0 &&
                        rp.SelectionNumber < lastSelectionNumber &&
                        (
                            (string.IsNullOrEmpty(rp.SelectionLabel) && string.IsNullOrEmpty(selectionLabel)) ||
                            rp.SelectionLabel == selectionLabel)
                        )
                    {
                        lastSelectionNumber = rp.SelectionNumber.Value;
                    }
                }

                return lastSelectionNumber - 1;
            }
        }

        /// <summary>
        /// Restores State from Plant after 1000 ms and clears any State error; since the rebuilt
        /// name matches Plant, StateChanged exits at its first check.
        /// </summary>
        private void Reset()
        {
            Global.JobSchedule.AddDispatcher(1000, new Action(() =>
            {
                RemoveError("State");
                State = GetStateName(this.Plant.State, this.Plant.SelectionNumber, this.Plant.SelectionLabel);
            }));
        }

        /// <summary>
        /// Writes each queued record to the offline database under the given work id, in the order
        /// the changes were made, then clears the queue and the change flag. It returns true once
        /// the writes finish, including when the queue is empty or null.
        /// </summary>
        public bool SaveOffline(long idOfflineWork)
        {

            if (this.OfflineSaveData != null && this.OfflineSaveData.Count > 0)
            {
                foreach (var data in this.OfflineSaveData)
                {
                    CharacterizationOfflineDatabase.AppendOfflineResearchSelection(idOfflineWork, data);
                }
            }
            this.OfflineSaveData = null;
            ((ICharacterizationDialogCustomDataContextIsChanged)this).IsChanged = false;
            return true;
        }
    }
}
