/*
 * Lets a characterization row change an accession's code. The cell tracks the old and new codes
 * and validates the new one. On commit it either saves the code through the web service or, when
 * the dialog works offline, appends a JSON record of the id and both codes to the offline
 * database. The old code and the row's concept are updated only after one of these succeeds.
 */
using Newtonsoft.Json;
using System;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable.Controls.Accessions {
    [JsonObject]
    public class  RecodeAccessionViewModel : BaseModel, ICharacterizationDialogCustomColumnDataContext, ICharacterizationDialogCustomDataContextIsChanged {


        /// <summary>
        /// Row and CustomColumn are left out of JSON, so an offline commit record carries only the
        /// id and the two codes.
        /// </summary>
        [JsonIgnore]
        public CharacterizationDialogViewModel.CharacterizationItem Row { get => row; set { if (row != value) { this.RaisePropertyChanging("Row"); row = value; this.RaisePropertyChanged("Row"); } } }
        [JsonIgnore]
        public CharacterizationDialogCustomColumn CustomColumn { get => customColumn; set { if (customColumn != value) { this.RaisePropertyChanging("CustomColumn"); customColumn = value; this.RaisePropertyChanged("CustomColumn"); } } }
        [JsonProperty]
        public Guid IdAccession { get => idAccession; set { if (idAccession != value) { this.RaisePropertyChanging("IdAccession"); idAccession = value; this.RaisePropertyChanged("IdAccession"); } } }
        [JsonProperty]
        public string OldCode { get => oldCode; set { if (oldCode != value) { this.RaisePropertyChanging("OldCode"); oldCode = value; this.RaisePropertyChanged("OldCode"); UpdateIsChanged(); } } }
        /// <summary>
        /// Setting a new code drops any earlier NewCode error, so a stale message never outlives
        /// the value it was about.
        /// </summary>
        [JsonProperty]
        public string NewCode { get => newCode; set { if (newCode != value) { this.RaisePropertyChanging("NewCode"); newCode = value; this.RemoveError("NewCode"); this.RaisePropertyChanged("NewCode"); UpdateIsChanged(); } } }


        CharacterizationDialogViewModel.CharacterizationItem row;
        CharacterizationDialogCustomColumn customColumn;
        Guid idAccession;
        string oldCode;
        string newCode;
        bool isChanged;
        [JsonIgnore]
        public bool IsChanged { get => isChanged; set { if (isChanged != value) { this.RaisePropertyChanging("IsChanged"); isChanged = value; this.RaisePropertyChanged("IsChanged"); } } }

        private void UpdateIsChanged() {

            // A non-empty code that differs counts as a change: old A1 with new B2 gives true,
            // while new A1 or an empty code gives false, and the comparison is case-sensitive.
            IsChanged = !string.IsNullOrEmpty(NewCode) && !string.Equals(OldCode, NewCode);

        }
        public bool AfterCommit() {

            // Trimming comes first, so a new code of " A1 " against an old A1 is no change and
            // returns true without saving.
            NewCode = NewCode?.Trim() ?? string.Empty;

            if (!IsChanged) {
                return true;
            }

            if (IdAccession == Guid.Empty) {
                // Falls back to the id of the row concept's accession, or Guid.Empty if the
                // concept has none.
                IdAccession = row.Concept.Accession?.Id ?? Guid.Empty;
            }

            if (!Row.DialogViewModel.WorkingOffline) {

                // A failed online save returns false before any local state is touched.
                if (!Execute()) {

                    return false;

                }

            } else {

                // Working Offline

                var str_commit = Newtonsoft.Json.JsonConvert.SerializeObject(this, CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
                var id_edit = CharacterizationOfflineDatabase.AppendOfflineCustomColumnCommit(Row.DialogViewModel.WorkOffline.IdData, nameof(RecodeAccessionViewModel), str_commit);

                // A negative id means the offline record was not stored.
                if (id_edit < 0) {
                    return false;
                }

            }

            // With the old code now equal to the new one, IsChanged drops back to false.
            OldCode = NewCode;

            if (row.Concept.Accession != null) {
                row.Concept.Accession.Code = NewCode;
            }
            row.Concept.Name = NewCode;
            return true;

        }

        public bool BeforeCommit() {
            return true;
        }

        /// <summary>
        /// Reads the accession by idAccession, so AfterCommit fills that in first, and a saved
        /// result is cached under Accession. followed by its id in N format.
        /// </summary>
        public bool Execute() {

            var accession = CacheObject.LoadAccession(idAccession);
            accession.Code = NewCode;
            accession.State = AccessionState.Ok;

            var result = Global.CallAPI<Accession>(new Func<IWebService, Accession>(x => x.SaveAccession(accession)), true);

            if (result != null) {
                Global.Cache.Add($"Accession.{result.Id:N}", result, new string[] { result.Id.ToString("N") });
            }

            return result != null;
        }

        public bool Validate() {

            // An unchanged code skips trimming and keeps any existing error.
            if (OldCode.Equals(NewCode)) {
                return true;
            }

            RemoveError("NewCode");

            NewCode = NewCode?.Trim() ?? string.Empty;

            if (string.IsNullOrEmpty(NewCode)) {
                return true;
            }

            // A 65-character code fails as too long, while one of 64 characters passes.
            if (NewCode.Length > 64) {
                AddError("NewCode", "Too long");
                return false;
            }

            if (NewCode.IndexOf(',') > -1) {
                AddError("NewCode", "Ilegal character");
                return false;
            }

            // Spaces are checked after trimming, so only inner spaces fail.
            if (NewCode.IndexOf(' ') > -1) {
                AddError("NewCode", "Ilegal character");
                return false;
            }

            return true;

        }

        public CharacterizationGroupExtra GetExtra() {
            return null;
        }

        public bool BeforeGoOffline() {
            return true;
        }

    }

}
