/*
 * Saves the editor's offline work as a new commit and reports its six steps on the shared progress
 * model. It stores the changed cell files, collects the changed values and extras, takes them as
 * saved, serializes them and applies pending photo transforms. It then serializes the work state
 * and appends the commit. SaveOfflineWorkFinish then moves the bar, shows a toast and closes the
 * progress dialog; SaveCommandOffline awaits the two in that order on a background task. The two
 * files-dialog helpers wait for ListFilesBeforeOpen to change after PopulateFileList, then take a
 * photo or upload a file and close the dialog.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using FileInfo = System.IO.FileInfo;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Converters;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Behavior;

namespace Dornebex.Noah.Portable.Dialogs
{
	public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
	{
		public async Task SaveOfflineWork()
		{
			await Global.ActionAsync(() =>
			{
				progress.Title = "Saving cell files...";
				progress.IsIndeterminate = false;
				progress.AllowClose = false;
				progress.Maximum = 6;
			});
			long offlineLength = 0L;

			// Blocks until every changed file is stored; their byte total starts the length shown
			// before the last step.
			SaveOfflineFiles(out long totalOfflineLength);
			offlineLength += totalOfflineLength;

			await Global.ActionAsync(() =>
			{
				progress.Title = "Reading changed values...";
				progress.Value++;
			});

			// Positions in Items, later handed to Serialize as the rows to write.
			List<int> acceptedItem = new List<int>();
			List<CharacterizationDataValue> valuesToUse = new List<CharacterizationDataValue>();
			List<CharacterizationGroupExtra> extrasToUse = new List<CharacterizationGroupExtra>();

			int itemNum = 0;
			foreach (CharacterizationItem item in Items)
			{
				// This pass (false) only collects values; a row is accepted if it yields values or
				// is otherwise changed, such as by a custom column.
				if (item.GetValues(valuesToUse, extrasToUse, false, WorkOffline?.Id,
						SelectedDate.Date))
					acceptedItem.Add(itemNum);
				else if (item.IsChanged)
					acceptedItem.Add(itemNum);
				itemNum++;
			}

			await Global.ActionAsync(() =>
			{
				progress.Title = "Applying changed values...";
				progress.Value++;
			});

			foreach (CharacterizationItem item in Items)
			{
				// This pass (true) takes the current values as saved, so it has to come after the
				// collecting pass above.
				item.GetValues(null, null, true, WorkOffline?.Id,
					SelectedDate.Date);
				if (item.IsIconsChanged)
				{
					// Icon changes go to the work apart from the commit; the flag is cleared so
					// the next save does not append them again.
					CharacterizationOfflineDatabase.AppendOfflineSaveIcons(WorkOffline.Id,
							new OfflineWorkSaveIcons
							{
								Table = SaveUserIconsTable.CharacterizationGroups,
								IdObject = item.Concept.CharacterizationGroup.Id,
								Icons = item.Concept.CharacterizationGroup.Icons
							});
					item.IsIconsChanged = false;
				}

				if (item.Concept.CustomColumnDataContext != null)
					foreach (object context in item.Concept.CustomColumnDataContext)
					{
						if (context is CharacterizationOfflineDatabase.IOfflineWorkSave offlineSave)
							offlineSave.SaveOffline(WorkOffline.Id);
					}
			}

			// Stamped with the full SelectedDate, while GetValues was given only its date part.
			foreach (CharacterizationDataValue value in valuesToUse)
				value.UpdatedAt = SelectedDate;

			await Global.ActionAsync(() =>
			{
				progress.Title = "Serializing commit...";
				progress.Value++;
			});

			string commitJson = null;
			string extraJson = null;
			// A failed serialization is passed on to the caller, so the commit is not appended
			// without that part.
			if (valuesToUse.Count > 0)
			{
				// With nothing collected the JSON stays null and the commit is appended without
				// that part.
				commitJson = JsonConvert.SerializeObject(valuesToUse, Formatting.Indented,
					CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
				// Counts characters rather than bytes; the total is only shown in the progress
				// title.
				offlineLength += commitJson.Length;
			}

			if (extrasToUse.Count > 0)
			{
				extraJson = JsonConvert.SerializeObject(extrasToUse, Formatting.Indented,
					CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults);
				offlineLength += extraJson.Length;
			}

			foreach (CharacterizationItem item in acceptedItem.Select(x => Items[x]))
			{
				CharacterizationItemData[] datas = item.Data;
				for (int i = 0; i < datas.Length; i++)
				{
					CharacterizationItemData data = datas[i];
					if (data.DataDefinition.Type == DataType.Photo)
					{
						// A photo cell without history yields no values; a null CurrentValue, or
						// one that is not a DataFileValue, is skipped.
						IEnumerable<DataFileValue> dataFileValues = data.History?.Select(x => x.CurrentValue as DataFileValue)
							?? Enumerable.Empty<DataFileValue>();
						foreach (DataFileValue f in dataFileValues.Where(x => x != null))
						{
							foreach (DataFileValue v in f.EnumerateDataFileValues())
							{
								if (v.Metadata?.Image?.ImageTransform != null)
									v.Metadata.Image.ImageTransform.Apply();
							}
						}
					}
				}
			}

			await Global.ActionAsync(() =>
			{
				progress.Title = "Serializing work state...";
				progress.Value++;
			});

			// When the work's stored items are incomplete, a null list makes Serialize write every
			// row, not just the accepted ones.
			if (!CharacterizationOfflineDatabase.ExistsAllWorkDataItems(WorkOffline.IdData))
				acceptedItem = null;
			// The callback updates the bar at most once per UpdateProgressOffset, as the point
			// reached before this step plus p.
			DateTime nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
			double currentProgressPoint = (double)progress.Value;
			Dictionary<int, string> soloItems = Serialize(true,
					out string workState,
					acceptedItem,
					p =>
				{
					if (DateTime.UtcNow >= nextProgressUpdate)
					{
						nextProgressUpdate = DateTime.UtcNow.Add(CharacterizationDialog.UpdateProgressOffset);
						Global.Action(() => { progress.Value = (decimal)(currentProgressPoint + p); });
					}
				});

			offlineLength += workState.Length;
			// Serialize may return null, which adds nothing.
			if ((soloItems?.Count ?? 0) > 0)
				offlineLength += soloItems.Values.Sum(x => x.Length);

			await Global.ActionAsync(() =>
			{
				progress.Title = "Saving work state... " + HumanLengthConverter.GetHumanLength(offlineLength, 2);
				progress.Value++;
			});

			// The returned record replaces WorkOffline, so later saves use its Id and IdData.
			WorkOffline = CharacterizationOfflineDatabase.AppendOfflineCommit(WorkOffline.Id,
				WorkOffline.IdData, workState, soloItems, commitJson, extraJson);
		}
		public async Task SaveOfflineWorkFinish()
		{
			await Global.ActionAsync(() => {
				progress.Title = "Finishing save...";
				// Multiplies by 61/60: a bar at 6 moves to 6.1.
				progress.Value *= 1.0166666666666666666666666666m;
			});

			await Global.ActionAsync(() => {
				ToastDialog.ShowSaved();
			});

			await Global.ActionAsync(() => {
				Hide();
			});
		}

		public void OpenOfflineWorkFilesDialog(OfflineWorkFilesDialog dialog, FileInfo file, string forceFilename,
			ProgressBarViewModel.SubTask progress, bool sentByBluetooth = false)
		{
			dialog.Title = "Files that can be saved";
			// Declared before it is assigned so the lambda can remove itself; it acts only on the
			// first ListFilesBeforeOpen change.
			PropertyChangedEventHandler loadRootFinishHandler = null;
			loadRootFinishHandler = (oo, ee) =>
			{
				if (ee.PropertyName == nameof(dialog.ViewModel.ListFilesBeforeOpen))
				{
					dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;
					Global.Action(() =>
					{
						// The command runs only when it can; the dialog closes either way.
						if (dialog.ViewModel.TakePhotoCommand.CanExecute(null))
							dialog.ViewModel.TakePhotoCommand.Execute(null);
						dialog.Close();
					});
				}
			};
			dialog.ViewModel.PropertyChanged += loadRootFinishHandler;
			dialog.ViewModel.PopulateFileList();
		}
		public void UploadOfflineWorkFilesDialog(OfflineWorkFilesDialog dialog, FileInfo file, string forceFilename,
			ProgressBarViewModel.SubTask progress, bool sentByBluetooth = false)
		{
			dialog.Title = "Files that can be saved";
			PropertyChangedEventHandler loadRootFinishHandler = null;
			loadRootFinishHandler = (oo, ee) =>
			{
				if (ee.PropertyName == nameof(dialog.ViewModel.ListFilesBeforeOpen))
				{
					dialog.ViewModel.PropertyChanged -= loadRootFinishHandler;
					Global.Action(() =>
					{
						// Full path, extension, forced name, subtask, the dialog as owner window
						// and the Bluetooth flag, in the order the upload command takes them.
						Tuple<string, string, string, ProgressBarViewModel.SubTask, Window, bool> parameter =
							new Tuple<string, string, string,
							ProgressBarViewModel.SubTask, Window, bool>(file.FullName, file.Extension, forceFilename,
							progress, dialog, sentByBluetooth);
						if (dialog.ViewModel.UploadFileCommand.CanExecute(parameter))
							dialog.ViewModel.UploadFileCommand.Execute(parameter);
						dialog.Close();
					});
				}
			};
			dialog.ViewModel.PropertyChanged += loadRootFinishHandler;
			dialog.ViewModel.PopulateFileList();
		}
	}
}
