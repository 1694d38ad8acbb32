/*
 * Loads an inventory task by its code, lists its packages, and lets the user record each package's
 * state, notes, location and measured weight. Loading runs inside Task.Run while a modal progress
 * dialog is open. CacheObject supplies the task, packages and accessions, and progress and List
 * changes go through Global.ActionAsync. Scanning or picking a row sets SelectedItem, whose setter
 * copies that package's values into the Current* fields; the weight and item-count commands then
 * keep currentWeight (kilograms) and currentItems in step. SavePackageItemCommand compares the
 * entered weight with the package's remaining plus locked weight, builds an extraction for the
 * difference, sends a copy to the service, invalidates cache entries and reloads the row. Weak
 * listeners on List and on each row's State keep StatePercent current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Dornebex.Noah.DDRLib;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;
using Dornebex.Noah.Portable.Controls.FileBrowser;
using Dornebex.Noah.Portable.Controls;

namespace Dornebex.Noah.Portable.Controls.InventoryTasks
{
    /// <summary>
    /// Implements IWeakEventListener so CollectionChangedEventManager and
    /// PropertyChangedEventManager can deliver List and row State changes without the collection or
    /// rows holding strong references back to this model.
    /// </summary>
    public class DialogViewModel : BaseModel, IWeakEventListener {
        /// <summary>
        /// One progress model is reused by every load; each load resets its Title, mode, Maximum
        /// and Value before use.
        /// </summary>
        private readonly ProgressDialogViewModel progress = new ProgressDialogViewModel();

        /// <summary>
        /// Weights are held in kilograms and multiplied by 1000 before formatting, so 1.2345 kg is
        /// shown as "1,234.50 g".
        /// </summary>
        private static readonly string weightFormat = "{0:#,##0.00} g";

        public DialogViewModel() {
            // One entry per enum value, paired with the value's name as its display text.
            StatesAvailable = new List<Tuple<NoahWebService.InventoryTaskPackageState, string>>();
            foreach (var state in Enum.GetValues(typeof(NoahWebService.InventoryTaskPackageState))) {
                StatesAvailable.Add(new Tuple<NoahWebService.InventoryTaskPackageState, string>((NoahWebService.InventoryTaskPackageState)state, state.ToString()));
            }

            // Assigning through the property rather than the field is what attaches the
            // collection-changed weak listener.
            List = new ObservableCollection<InventoryTaskItem>();

            ShowInfoCommand = new SimpleCommand(
                delegate (object o) {
                    // Needs a loaded task code; an empty string counts as not loaded.
                    return !String.IsNullOrEmpty(InventoryTaskLoaded);
                },
                delegate (object o) {
                    var inventoryTask = CacheObject.LoadInventoryTask(InventoryTaskLoaded);
                    if (inventoryTask != null) {
                        var vm = new InfoDialogViewModel {
                            IdInventoryTask = inventoryTask.Id,
                            Subject = inventoryTask.Subject,
                            Description = inventoryTask.Description,
                        };
                        vm.CurrentState = vm.States.Where(x => x.Item2 == inventoryTask.State).FirstOrDefault();
                        var dialog = new InfoDialog {
                            DataContext = vm,
                        };
                        dialog.Loaded += delegate (object oo, RoutedEventArgs ee) {
                        };
                        dialog.Closing += delegate (object oo, System.ComponentModel.CancelEventArgs ee) {
                            // The task is reloaded from the cache when the info dialog closes, so
                            // a subject edited there shows up here.
                            inventoryTask = CacheObject.LoadInventoryTask(InventoryTaskLoaded);
                            Subject = inventoryTask.Subject;
                        };
                        dialog.Show();
                    }
                }
            );
            // Ties the command to InventoryTaskLoaded change notifications raised by this model.
            ShowInfoCommand.AddPropertyDependency("InventoryTaskLoaded", this);

            LoadInventoryTaskCommand = new SimpleCommand(
                delegate (object o) {
                    // IsLoading keeps a second load from starting while one is still running.
                    return !IsLoading && !String.IsNullOrEmpty(InventoryTaskToLoad);
                },
                async delegate (object o) {
                    IsLoading = true;
                    if (Properties.Settings.Default.SoundBeepOnPressEnter) {
                        Global.PlayBeepSound();
                    }
                    // Rows and any earlier lookup error are cleared before the background work
                    // starts, so a failed lookup leaves an empty list.
                    List.Clear();
                    RemoveError("InventoryTaskToLoad");

                    // The dialog is created before the work starts; it is shown modally further
                    // down and closed by the continuation.
                    var progressDialog = ProgressDialog.Create(progress, Window);
                    // All cache calls run off the calling thread; progress, List and error changes
                    // are passed to Global.ActionAsync.
                    var task = Task.Run(async () => {
                        await Global.ActionAsync(delegate () {
                            progress.Title = "Loading...";
                            progress.IsIndeterminate = true;
                        });
                        var inventoryTask = CacheObject.LoadInventoryTask(InventoryTaskToLoad);
                        if (inventoryTask != null) {
                            // Only a Pending task can be loaded. Any other state gets a "Not
                            // allowed" error, and both the list and InventoryTaskLoaded keep their
                            // values from before.
                            if (inventoryTask.State != NoahWebService.InventoryTaskState.Pending) {
                                await Global.ActionAsync(delegate () {
                                    AddError("InventoryTaskToLoad", "Not allowed");
                                });
                            } else {
                                // The loaded code and subject are set before the packages are
                                // read, so they stay set even if a later package load throws.
                                InventoryTaskLoaded = inventoryTask.Code;
                                Subject = inventoryTask.Subject;
                                var inventoryTaskPackages = CacheObject.ListInventoryTaskPackages(inventoryTask.Id);
                                await Global.ActionAsync(delegate () {
                                    progress.Title = "Loading...";
                                    progress.IsIndeterminate = false;
                                    // The bar switches to determinate mode with one step per
                                    // package id; with 40 packages Maximum is 40, and Value is
                                    // raised before each package is read.
                                    progress.Maximum = inventoryTaskPackages.Length;
                                    progress.Value = 0;
                                });
                                foreach (var idInventoryTaskPackage in inventoryTaskPackages) {
                                    await Global.ActionAsync(delegate () {
                                        progress.Value++;
                                    });
                                    var inventoryTaskPackage = CacheObject.LoadInventoryTaskPackage(idInventoryTaskPackage);
                                    // A package entry without an accession id is looked up with
                                    // Guid.Empty; when the lookup returns null, Accession is left
                                    // null.
                                    var accession = CacheObject.LoadAccession(inventoryTaskPackage.Package.Entry.IdAccession ?? Guid.Empty);
                                    var newItem = new InventoryTaskItem(this) {
                                        Id = inventoryTaskPackage.Id,
                                        Accession = accession?.Code,
                                    };
                                    // The row is filled before it is added, so its State is
                                    // already set when the State listener is attached.
                                    newItem.Load(inventoryTaskPackage);
                                    await Global.ActionAsync(delegate () {
                                        List.Add(newItem);
                                    });
                                }
                            }
                        } else {
                            await Global.ActionAsync(delegate () {
                                AddError("InventoryTaskToLoad", "Not exists");
                            });
                        }
                    }).ContinueWith(async t => {
                        await Global.ActionAsync(delegate () {
                            // Raised here because each row's State was set before the row was
                            // added, so no State change event reached this model during the load.
                            RaisePropertyChanged("StatePercent");
                            if (t.IsFaulted) {
                                // A security exception closes the progress dialog and shows its
                                // message in a box. Any other exception leaves the dialog open
                                // with its message in error mode.
                                if (t.Exception.InnerException is NoahSecurityException) {
                                    progressDialog.DialogResult = null;
                                    progressDialog.Close();
                                    NoahMessageBox.Show(
                                        t.Exception.InnerException.Message,
                                        NoahMessageBox.TypeButton.Ok,
                                        NoahMessageBox.TypeIcon.Stop,
                                        null,
                                        null,
                                        null, true);
                                } else {
                                    progress.Title = "Error";
                                    progress.Description = t.Exception.InnerException.Message;
                                    progress.IsIndeterminate = true;
                                    progress.Error = true;
                                }
                            } else {
                                // On success the dialog closes with the progress model passed to
                                // Close.
                                progressDialog.Close(progress);
                            }

                            // IsLoading is cleared in all three outcomes, which lets the load
                            // command run again.
                            IsLoading = false;
                        });
                    });
                    // ShowDialog blocks here until the continuation or the user closes the dialog;
                    // the task is awaited only after that.
                    progressDialog.ShowDialog();
                    await task;
                }
            );
            LoadInventoryTaskCommand.AddPropertyDependency("InventoryTaskToLoad", this);

            CancelLoadInventoryTaskCommand = new SimpleCommand(
                delegate (object o) {
                    return true;
                },
                delegate (object o) {
                    // Puts the code of the task already loaded back into the input, or an empty
                    // string when none is loaded; the setter also clears the input's error.
                    InventoryTaskToLoad = InventoryTaskLoaded ?? String.Empty;
                }
            );

            SavePackageItemCommand = new SimpleCommand(
                delegate (object o) {
                    return SelectedItem != null;
                },
                delegate (object o) {
                    // Builds the saved package from the cached task package plus the Current*
                    // fields, then sends it to the service.
                    var packageItem = CacheObject.LoadInventoryTaskPackage(SelectedItem.Id);
                    var package = CacheObject.LoadPackage(packageItem.IdPackage);
                    var copy = new NoahWebService.InventoryTaskPackage();
                    // Changes go to a copy, so the cached object stays untouched unless the
                    // service reports success.
                    Global.CopyProperties(packageItem, copy);
                    copy.State = CurrentState;
                    copy.Notes = CurrentNotes;

                    // A location is sent only when the user changed it; Guid.Empty is sent as
                    // null, meaning no location.
                    if (CurrentIdLocationChanged) {
                        copy.DoChangeLocation = true;
                        copy.IdLocation = CurrentIdLocation == Guid.Empty ? (Guid?)null : CurrentIdLocation;
                    }
                    // w is the weight the server knows about, in kilograms, taken from the package
                    // info.
                    var w = GetCurrentWeight(copy);
                    // Both sides are rounded to six places before comparing. When currentWeight is
                    // null it falls back to w, so no extraction is built.
                    if (Math.Round(w, 6) != Math.Round(currentWeight ?? w, 6)) {
                        // create extraction
                        if (copy.PackageExtraction == null) {
                            copy.PackageExtraction = new PackageExtraction {
                                Id = Guid.NewGuid(),
                                IsNew = true,
                                IdPackage = copy.IdPackage,
                                IdRelated = copy.Id,
                                Subject = $"Inventory: {InventoryTaskLoaded}",
                                IdUser = Global.User.Id,
                                Date = DateTime.UtcNow,
                            };
                        }
                        // The extraction weight is the server weight plus any earlier extraction
                        // weight minus the entered weight. Example: 0.5 kg known, none earlier,
                        // 0.3 kg entered gives 0.2. With 0.2 earlier and 0.25 entered: 0.5 + 0.2 −
                        // 0.25 = 0.45.
                        copy.PackageExtraction.Weight = Math.Round(w + (copy.PackageExtraction.Weight ?? 0M) - (currentWeight ?? 0M), 6);
                        if (package.Entry.Weight != null && package.Entry.Seeds != null) {
                            // Weight per seed comes from the entry's totals. For 2 kg over 4000
                            // seeds it is 0.0005 kg, so a 0.2 kg extraction gives Amount 400; the
                            // int cast drops any fraction.
                            var weightPerSeed = package.Entry.Weight.Value / package.Entry.Seeds.Value;
                            copy.PackageExtraction.Amount = (int)(copy.PackageExtraction.Weight / weightPerSeed);
                        }

                        // A zero net weight (an earlier extraction that the entered weight
                        // cancels) drops the extraction object but still sets DoExtraction, so the
                        // save call receives the flag with no extraction attached. A weight change
                        // whose Amount is 0 (no seed count, or less than one seed) is kept.
                        if (copy.PackageExtraction.Weight == 0) {
                            copy.DoExtraction = true;
                            copy.PackageExtraction = null;
                        } else {
                            copy.DoExtraction = true;
                            // A positive weight means less material than recorded and becomes
                            // Removed; a negative one becomes Added.
                            if (copy.PackageExtraction.Weight > 0) {
                                copy.PackageExtraction.Type = PackageExtractionType.Removed;

                            } else {
                                copy.PackageExtraction.Type = PackageExtractionType.Added;
                            }
                        }

                    }
                    // The date is set again here, so an existing extraction that is sent again
                    // carries the time of this save.
                    if (copy.PackageExtraction != null) {
                        copy.PackageExtraction.Date = DateTime.UtcNow;
                    }
                    bool saved;
                    try {
                        // A FaultException shows its message and returns before any flag, cache
                        // entry or row is touched.
                        saved = Global.CallAPI<bool>(x => x.SaveInventoryTaskPackage(copy), true);
                    } catch (System.ServiceModel.FaultException ex) {
                        NoahMessageBox.Show("Error doing extraction" + Environment.NewLine + ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, null, null, null, true);
                        return;
                    }
                    if (saved) {
                        // "N" formats the Guid as 32 hex digits with no hyphens. These keys match
                        // the cache dependencies for the task package, the package and the package
                        // info.
                        Global.Cache.InvalidateDependency(copy.Id.ToString("N"));
                        Global.Cache.InvalidateDependency(copy.IdPackage.ToString("N"));
                        Global.Cache.InvalidateDependency("Info.IdPackage." + copy.IdPackage.ToString("N"));

                        if (copy.PackageExtraction != null) {
                            Global.Cache.InvalidateDependency(copy.PackageExtraction.Id.ToString("N"));
                        }

                        // The IsNew and Do* flags are cleared so that the object copied back into
                        // the cache does not carry them into a later save.
                        copy.IsNew = false;
                        if (copy.PackageExtraction != null) {
                            copy.PackageExtraction.IsNew = false;
                        }

                        copy.DoChangeLocation = false;
                        copy.DoExtraction = false;

                        // Info is cleared on both objects before copying back so that stale
                        // remaining and locked weights are not kept on the cached object; the
                        // invalidated cache entry supplies fresh values (Package.Info loads it).
                        copy.Package.Info = null;
                        packageItem.Package.Info = null;
                        // The saved values are copied back into the cached task package, so the
                        // next LoadInventoryTaskPackage returns them.
                        Global.CopyProperties(copy, packageItem);

                        // The row is refreshed from the copy. If an extraction remains, its IsNew
                        // is now false, so the row's IsWeightChanged becomes true.
                        SelectedItem.Load(copy);

                        // Raised after a successful save so that subscribers can return to
                        // scanning.
                        SelectScanCode?.Invoke(this, EventArgs.Empty);

                        NoahMessageBox.Show("Saved", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Info, null, null, null, true);
                    } else {
                        // Reached when the service returns false, as opposed to throwing a fault.
                        NoahMessageBox.Show("Error doing extraction", NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error, null, null, null, true);
                    }
                }
            );
            SavePackageItemCommand.AddPropertyDependency("SelectedItem", this);

            OpenInventoryTaskFilesCommand = new SimpleCommand(
                delegate (object o) {
                    // Checks for null only, unlike ShowInfoCommand, which also rejects an empty
                    // string.
                    return InventoryTaskLoaded != null;
                },
                delegate (object o) {
                    var inventoryTask = CacheObject.LoadInventoryTask(InventoryTaskLoaded);
                    // Opens a non-modal file browser bound to the task's id, with the task code
                    // used in the title.
                    var dialog = new FileBrowser.Dialog(
                        FileBrowser.ObjectType.InventoryTask,
                        inventoryTask.Id,
                        $"Files of inventory task: {inventoryTask.Code}",
                        inventoryTask.Code);
                    dialog.Loaded += delegate (object oo, RoutedEventArgs ee) {

                    };
                    dialog.Closing += delegate (object oo, System.ComponentModel.CancelEventArgs ee) {

                    };
                    dialog.Show();
                }
            );
            OpenInventoryTaskFilesCommand.AddPropertyDependency("InventoryTaskLoaded", this);

            SetCurrentPackageStateCommand = new SimpleCommand(
                delegate (object o) {
                    return SelectedItem != null;
                },
                delegate (object o) {

                    // The parameter's text is parsed as an enum name such as "Ok"; Enum.Parse
                    // throws on an unknown name. Only CurrentState changes, and the row's State
                    // follows after a save.
                    var state = (NoahWebService.InventoryTaskPackageState)Enum.Parse(typeof(NoahWebService.InventoryTaskPackageState), o.ToString());

                    CurrentState = state;
                }
            );
            SetCurrentPackageStateCommand.AddPropertyDependency("SelectedItem", this);

            ChangeCurrentItemsCommand = new SimpleCommand(
                delegate (object o) {
                    // Enabled only when item counting is allowed, which means the package has a
                    // weight per envelope, and the count text is not empty.
                    return CurrentItemsStringEnabled && !String.IsNullOrEmpty(CurrentItemsString);
                },
                delegate (object o) {
                    try {
                        // "+" adds 0.1 and "-" subtracts 0.1 only if the result stays at or above
                        // zero, so 0.05 stays 0.05. A null count stays null, and any other
                        // parameter only reformats the count.
                        if (String.Compare(o.ToString(), "+") == 0) {
                            currentItems = currentItems + 0.1M;
                        } else if (String.Compare(o.ToString(), "-") == 0) {
                            if ((currentItems - 0.1M) >= 0M) {
                                currentItems = currentItems - 0.1M;
                            }
                        }
                        CurrentItemsString = currentItems?.ToString("#,##0.00");
                        var packageItem = CacheObject.LoadInventoryTaskPackage(SelectedItem.Id);
                        // The weight follows the count: 0.05 kg per envelope × 10.1 envelopes =
                        // 0.505 kg, shown as "505.00 g".
                        currentWeight = packageItem.Package.WeightPerEnvelope.Value * currentItems;
                        CurrentWeightString = String.Format(weightFormat, currentWeight.Value * 1000);
                    } catch {
                    }
                }
            );
            ChangeCurrentItemsCommand.AddPropertyDependency("CurrentItemsStringEnabled", this);
            ChangeCurrentItemsCommand.AddPropertyDependency("CurrentItemsString", this);

            ScanCommand = new SimpleCommand(
                delegate (object o) {
                    return InventoryTaskLoaded != null;
                },
                delegate (object o) {
                    if (Properties.Settings.Default.SoundBeepOnPressEnter) {
                        Global.PlayBeepSound();
                    }
                    // The trimmed scan text is matched against row package codes, first exactly
                    // and then as a prefix, ignoring case; in both passes the first row in list
                    // order wins.
                    var item = List.Where(x => x.Package.Equals((ScanText ?? String.Empty).Trim(), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (item != null) {
                        // Selecting a row sets ScanText to that package's code, which also clears
                        // any ScanText error.
                        SelectedItem = item;
                    } else {
                        item = List.Where(x => x.Package.StartsWith((ScanText ?? String.Empty).Trim(), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                        if (item != null) {
                            SelectedItem = item;
                        } else {
                            // When nothing matches, an error is set on the scan input and the
                            // selection is cleared, which resets the Current* fields.
                            AddError("ScanText", "Not found!");
                            SelectedItem = null;
                        }
                    }

                    // Raised whether or not a row was found.
                    SelectScanCode?.Invoke(this, EventArgs.Empty);
                }
            );
            ScanCommand.AddPropertyDependency("InventoryTaskLoaded", this);

            ShowScanDialogCommand = new SimpleCommand(
                delegate (object o) {
                    return InventoryTaskLoaded != null;
                },
                delegate (object o) {
                    // The barcode dialog's callback writes the code into ScanText and then runs
                    // the normal scan when it is allowed.
                    ScanBarcodeDialog.Show(Window, delegate (string code) {
                        ScanText = code;
                        if (ScanCommand.CanExecute(null)) {
                            ScanCommand.Execute(null);
                        }
                    });
                }
            );
            ShowScanDialogCommand.AddPropertyDependency("InventoryTaskLoaded", this);

            CancelScanCommand = new SimpleCommand(
                delegate (object o) {
                    return true;
                },
                delegate (object o) {
                    // Clears only the error; the scan text and the selection stay as they are.
                    RemoveError("ScanText");
                }
            );

            // Accepts digits with an optional decimal part, an optional single space, then an
            // optional lowercase "g" or "kg", with spaces around the whole. Commas are removed
            // before matching, so "1,250.5 g" becomes 1250.5 grams.
            var re = new Regex(@"^ *(\d+(?:\.\d*)?) ?(g|kg)? *$");
            CurrentWeightValidateCommand = new SimpleCommand(
                delegate (object o) {
                    return true;
                },
                delegate (object o) {
                    var m = re.Match(CurrentWeightString.Replace(",", ""));
                    if (m.Success) {
                        // The number is parsed with the invariant culture, so a period is always
                        // the decimal separator.
                        var value = decimal.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        var unit = "g";
                        // The unit is read from the second group. When no unit was typed, that
                        // group's value is empty, and the empty case below treats it as grams.
                        if (m.Groups[1].Success) {
                            unit = m.Groups[2].Value;
                        }
                        switch (unit.ToLower()) {
                            case "":
                            case "g":
                                // Grams become kilograms: "250" gives 0.25.
                                currentWeight = value / 1000M;
                                break;
                            case "kg":
                                currentWeight = value;
                                break;
                        }
                        // Writes the value back in the standard format, so "1.5kg" becomes
                        // "1,500.00 g".
                        CurrentWeightString = String.Format(weightFormat, currentWeight.Value * 1000);
                        var packageItem = SelectedItem != null ? CacheObject.LoadInventoryTaskPackage(SelectedItem.Id) : null;
                        if (packageItem?.Package.WeightPerEnvelope != null) {
                            // When the package has a weight per envelope, the count is recomputed
                            // from the weight: 1.5 kg / 0.05 kg = 30, shown as "30.00".
                            currentItems = currentWeight.Value / packageItem.Package.WeightPerEnvelope.Value;
                            CurrentItemsString = currentItems?.ToString("#,##0.00");
                        }
                        RemoveError("CurrentWeightString"); 
                    } else {
                        AddError("CurrentWeightString", "Invalid format");
                    }
                }
            );

            CurrentItemsValidateCommand = new SimpleCommand(
                delegate (object o) {
                    return true;
                },
                delegate (object o) {
                    if (!String.IsNullOrEmpty(CurrentItemsString)) {
                        decimal value;
                        // The count is parsed with the current culture. Zero and negative values
                        // are rejected with "Invalid value".
                        if (decimal.TryParse(CurrentItemsString, out value)) {
                            if (value > 0.0M) {
                                currentItems = Convert.ToDecimal(CurrentItemsString);
                                var packageItem = CacheObject.LoadInventoryTaskPackage(SelectedItem.Id);
                                // The weight is recomputed from the count, using the package's
                                // weight per envelope.
                                currentWeight = packageItem.Package.WeightPerEnvelope.Value * currentItems;
                                RemoveError("CurrentItemsString");
                            } else {
                                AddError("CurrentItemsString", "Invalid value");
                            }
                        } else {
                            AddError("CurrentItemsString", "Invalid value");
                        }
                    } else {
                        // An empty count clears the error and keeps the previous currentItems and
                        // currentWeight.
                        RemoveError("CurrentItemsString");
                    }
                }
            );
        }

        /// <summary>
        /// Only a row's State change matters here, because it changes the share of processed rows.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            var item = sender as InventoryTaskItem;
            if (item != null) {
                if (e.PropertyName == "State") {
                    RaisePropertyChanged("StatePercent");
                }
            }
        }

        /// <summary>
        /// Current weight in kilograms is remaining plus locked weight; Package.Info loads the
        /// package's info when it holds none.
        /// </summary>
        private decimal GetCurrentWeight(NoahWebService.InventoryTaskPackage packageItem)
        {
            // For example, 0.4 kg remaining and 0.1 kg locked give 0.5 kg.
            return packageItem.Package.Info.RemainingWeight + packageItem.Package.Info.LockedWeight;
        }

        /// <summary>
        /// Returns the number of envelopes, or null when the package has no weight per envelope;
        /// 0.5 kg / 0.05 kg gives 10.
        /// </summary>
        private decimal? GetCurrentItems(NoahWebService.InventoryTaskPackage packageItem)
        {
            return packageItem.Package.WeightPerEnvelope != null ? GetCurrentWeight(packageItem) / packageItem.Package.WeightPerEnvelope : (decimal?)null;
        }

        /// <summary>
        /// Returns true for both managers this model registers with, even when the sender is not
        /// one it acts on, and false for any other manager.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
            if (managerType == typeof(CollectionChangedEventManager)) {
                if (sender == List && e is NotifyCollectionChangedEventArgs) {
                    List_CollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
                }
                return true;
            }
            if (managerType == typeof(PropertyChangedEventManager)) {
                var item = sender as InventoryTaskItem;
                if (item != null) {
                    Item_PropertyChanged(sender, e as PropertyChangedEventArgs);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Owner window for the progress and barcode dialogs that the commands open.
        /// </summary>
        public Window Window { get; set; }

        private string inventoryTaskToLoad;
        public string InventoryTaskToLoad {
            get {
                return inventoryTaskToLoad;
            }
            set {
                // Changing the code clears any lookup error left on it.
                if (inventoryTaskToLoad != value) {
                    inventoryTaskToLoad = value;
                    RemoveError("InventoryTaskToLoad");
                    RaisePropertyChanged("InventoryTaskToLoad");
                }
            }
        }

        private string inventoryTaskLoaded;
        public string InventoryTaskLoaded {
            get {
                return inventoryTaskLoaded;
            }
            // Set only by a successful load, so it always names a Pending task that has been read
            // from the cache.
            private set {
                if (inventoryTaskLoaded != value) {
                    inventoryTaskLoaded = value;
                    RaisePropertyChanged("InventoryTaskLoaded");
                }
            }
        }

        private bool isLoading;
        /// <summary>
        /// True while a load runs; cleared by the load's continuation.
        /// </summary>
        public bool IsLoading {
            get {
                return isLoading;
            }
            private set {
                if (isLoading != value) {
                    isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        #region List
        private ObservableCollection<InventoryTaskItem> list;
        public ObservableCollection<InventoryTaskItem> List {
            get {
                return list;
            }
            set {
                if (list != value) {
                    if (list != null) {
                        CollectionChangedEventManager.RemoveListener(list, this);
                        if (list.Count > 0) {
                            // Synthetic Remove and Add events, each carrying the whole collection,
                            // detach State listeners from rows of the old collection and attach
                            // them to rows of the new one.
                            List_CollectionChanged(List, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
                        }
                    }
                    list = value;
                    if (list != null) {
                        CollectionChangedEventManager.AddListener(list, this);
                        if (list.Count > 0) {
                            List_CollectionChanged(List, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
                        }
                    }
                    RaisePropertyChanged("List");
                }
            }
        }

        /// <summary>
        /// Attaches or detaches a weak State listener on each row that is added or removed.
        /// </summary>
        private void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.OldItems != null && e.OldItems.Count > 0) {
                foreach (var item in e.OldItems.Cast<InventoryTaskItem>()) {
                    PropertyChangedEventManager.RemoveListener(item, this, "State");
                }
            }
            if (e.NewItems != null && e.NewItems.Count > 0) {
                foreach (var item in e.NewItems.Cast<InventoryTaskItem>()) {
                    PropertyChangedEventManager.AddListener(item, this, "State");
                }
            }
        }

        private InventoryTaskItem selectedItem;
        /// <summary>
        /// Changing the selection loads the package from the cache and copies its values into the
        /// Current* fields.
        /// </summary>
        public InventoryTaskItem SelectedItem {
            get {
                return selectedItem;
            }
            set {
                if (selectedItem != value) {
                    selectedItem = value;
                    if (selectedItem != null) {
                        CurrentState = selectedItem.State;
                        var packageItem = CacheObject.LoadInventoryTaskPackage(SelectedItem.Id);
                        // Showing the package code in the scan input also clears any ScanText
                        // error.
                        ScanText = packageItem.Package.CodeName;
                        // Exactly one of the count and weight inputs is enabled: the count when a
                        // weight per envelope exists, the weight otherwise.
                        CurrentItemsStringEnabled = packageItem.Package.WeightPerEnvelope != null;
                        CurrentWeightStringEnabled = packageItem.Package.WeightPerEnvelope == null;
                        currentWeight = GetCurrentWeight(packageItem);
                        CurrentWeightString = String.Format(weightFormat, currentWeight * 1000);
                        if (packageItem.Package.WeightPerEnvelope != null) {
                            currentItems = GetCurrentItems(packageItem);
                            CurrentItemsString = currentItems?.ToString("#,##0.00");
                        } else {
                            CurrentItemsString = null;
                        }
                        // CurrentIdLocationChanged is reset after CurrentIdLocation, because that
                        // setter marks the location as changed; otherwise a save would always send
                        // the location.
                        CurrentIdLocation = packageItem.Package.IdLocation;
                        CurrentIdLocationChanged = false;
                        CurrentNotes = packageItem.Notes;
                    } else {
                        // With no selection, the fields return to Pending and empty values and the
                        // count input is turned off.
                        CurrentState = NoahWebService.InventoryTaskPackageState.Pending;
                        currentWeight = null;
                        CurrentWeightString = null;
                        currentItems = null;
                        CurrentItemsString = null;
                        CurrentItemsStringEnabled = false;
                        CurrentIdLocation = null;
                        CurrentIdLocationChanged = false;
                        CurrentNotes = null;
                    }
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
        #endregion

        private string subject;
        public string Subject {
            get {
                return subject;
            }
            set {
                if (subject != value) {
                    subject = value;
                    RaisePropertyChanged("Subject");
                }
            }
        }

        /// <summary>
        /// Built once in the constructor.
        /// </summary>
        public List<Tuple<NoahWebService.InventoryTaskPackageState, string>> StatesAvailable { get; set; }

        /// <summary>
        /// Set by the view; row icons and the current-state icon read these templates.
        /// </summary>
        private DataTemplate statePendingTemplate;
        public DataTemplate StatePendingTemplate {
            get {
                return statePendingTemplate;
            }
            set {
                if (statePendingTemplate != value) {
                    statePendingTemplate = value;
                    RaisePropertyChanged("StatePendingTemplate");
                }
            }
        }

        private DataTemplate stateOkTemplate;
        public DataTemplate StateOkTemplate {
            get {
                return stateOkTemplate;
            }
            set {
                if (stateOkTemplate != value) {
                    stateOkTemplate = value;
                    RaisePropertyChanged("StateOkTemplate");
                }
            }
        }

        private DataTemplate stateBadTemplate;
        public DataTemplate StateBadTemplate {
            get {
                return stateBadTemplate;
            }
            set {
                if (stateBadTemplate != value) {
                    stateBadTemplate = value;
                    RaisePropertyChanged("StateBadTemplate");
                }
            }
        }

        /// <summary>
        /// Percentage of rows that are no longer Pending: 3 of 4 gives 75.0. Returns null for an
        /// empty list.
        /// </summary>
        public double? StatePercent {
            get {
                var total = List.Count;
                var processedTex = List.Where(x => x.State != NoahWebService.InventoryTaskPackageState.Pending).Count();
                if (total > 0) {
                    return ((double)processedTex / (double)total) * 100.0;
                }
                return null;
            }
        }

        private string scanText;
        public string ScanText {
            get {
                return scanText;
            }
            set {
                // Any change to the scan text clears the "Not found!" error.
                if (scanText != value) {
                    scanText = value;
                    RemoveError("ScanText");
                    RaisePropertyChanged("ScanText");
                }
            }
        }

        /// <summary>
        /// Raised after a scan and after a successful save.
        /// </summary>
        public event EventHandler SelectScanCode;

        #region Commands
        public SimpleCommand ScanCommand { get; set; }
        public SimpleCommand ShowScanDialogCommand { get; set; }
        public SimpleCommand CancelScanCommand { get; set; }

        /// <summary>
        /// Returns null for a state value outside the three handled here.
        /// </summary>
        public DataTemplate CurrentStateIconTemplate {
            get {
                switch (CurrentState) {
                    case NoahWebService.InventoryTaskPackageState.Pending:
                        return StatePendingTemplate;
                    case NoahWebService.InventoryTaskPackageState.Ok:
                        return StateOkTemplate;
                    case NoahWebService.InventoryTaskPackageState.Bad:
                        return StateBadTemplate;
                }
                return null;
            }
        }

        private NoahWebService.InventoryTaskPackageState currentState;
        public NoahWebService.InventoryTaskPackageState CurrentState {
            get {
                return currentState;
            }
            set {
                if (currentState != value) {
                    currentState = value;
                    RaisePropertyChanged("CurrentState");
                    // The icon template depends on the state, so both notifications are raised.
                    RaisePropertyChanged("CurrentStateIconTemplate");
                }
            }
        }

        private string currentWeightString;
        public string CurrentWeightString {
            get {
                return currentWeightString;
            }
            set {
                if (currentWeightString != value) {
                    currentWeightString = value;
                    // Editing the text clears the format error until the weight is validated
                    // again.
                    RemoveError("CurrentWeightString");
                    RaisePropertyChanged("CurrentWeightString");
                }
            }
        }
        public SimpleCommand CurrentWeightValidateCommand { get; set; }

        /// <summary>
        /// Weight in kilograms entered for the selected package, or null with no selection; the
        /// save compares it with the server weight.
        /// </summary>
        private decimal? currentWeight;

        private bool currentItemsStringEnabled;
        public bool CurrentItemsStringEnabled {
            get {
                return currentItemsStringEnabled;
            }
            set {
                if (currentItemsStringEnabled != value) {
                    currentItemsStringEnabled = value;
                    RaisePropertyChanged("CurrentItemsStringEnabled");
                }
            }
        }

        private bool currentWeightStringEnabled;
        public bool CurrentWeightStringEnabled {
            get {
                return currentWeightStringEnabled;
            }
            set {
                if (currentWeightStringEnabled != value) {
                    currentWeightStringEnabled = value;
                    RaisePropertyChanged("CurrentWeightStringEnabled");
                }
            }
        }

        private string currentItemsString;
        public string CurrentItemsString {
            get {
                return currentItemsString;
            }
            set {
                if (currentItemsString != value) {
                    currentItemsString = value;
                    // Editing the text clears the value error until the count is validated again.
                    RemoveError("CurrentItemsString");
                    RaisePropertyChanged("CurrentItemsString");
                }
            }
        }
        public SimpleCommand CurrentItemsValidateCommand { get; set; }

        /// <summary>
        /// Envelope count for the selected package, or null when the package has no weight per
        /// envelope or nothing is selected.
        /// </summary>
        private decimal? currentItems;

        private Guid? currentIdLocation;
        public Guid? CurrentIdLocation {
            get {
                return currentIdLocation;
            }
            set {
                if (currentIdLocation != value) {
                    currentIdLocation = value;
                    // Any new value marks the location as changed, so a save will send it.
                    CurrentIdLocationChanged = true;
                    RaisePropertyChanged("CurrentIdLocation");
                }
            }
        }

        private bool currentIdLocationChanged;
        /// <summary>
        /// Decides whether a save sends a location; SelectedItem resets it to false after loading
        /// the package's location.
        /// </summary>
        public bool CurrentIdLocationChanged {
            get {
                return currentIdLocationChanged;
            }
            set {
                if (currentIdLocationChanged != value) {
                    currentIdLocationChanged = value;
                    RaisePropertyChanged("CurrentIdLocationChanged");
                }
            }
        }

        private string currentNotes;
        /// <summary>
        /// Copied into the saved package's Notes when the package is saved.
        /// </summary>
        public string CurrentNotes {
            get {
                return currentNotes;
            }
            set {
                if (currentNotes != value) {
                    currentNotes = value;
                    RaisePropertyChanged("CurrentNotes");
                }
            }
        }

        public SimpleCommand LoadInventoryTaskCommand { get; set; }
        public SimpleCommand CancelLoadInventoryTaskCommand { get; set; }
        public SimpleCommand ShowInfoCommand { get; set; }
        public SimpleCommand SetCurrentPackageStateCommand { get; set; }
        public SimpleCommand ChangeCurrentItemsCommand { get; set; }
        public SimpleCommand SavePackageItemCommand { get; set; }
        public SimpleCommand OpenInventoryTaskFilesCommand { get; set; }
        #endregion

        #region Internal
        /// <summary>
        /// One list row. It keeps display values copied from an inventory task package and reads
        /// its icon templates and weight helpers from the owner.
        /// </summary>
        public class InventoryTaskItem : BaseModel {
            /// <summary>
            /// Owner view model that supplies the state templates and the weight calculations for
            /// this row.
            /// </summary>
            private readonly DialogViewModel owner;

            public InventoryTaskItem(DialogViewModel owner) {
                this.owner = owner;
            }

            private Guid id;
            public Guid Id {
                get {
                    return id;
                }
                set {
                    if (id != value) {
                        id = value;
                        RaisePropertyChanged("Id");
                    }
                }
            }

            /// <summary>
            /// Follows State; returns null for a state value outside the three handled here.
            /// </summary>
            public DataTemplate IconTemplate {
                get {
                    switch (State) {
                        case NoahWebService.InventoryTaskPackageState.Pending:
                            return owner.StatePendingTemplate;
                        case NoahWebService.InventoryTaskPackageState.Ok:
                            return owner.StateOkTemplate;
                        case NoahWebService.InventoryTaskPackageState.Bad:
                            return owner.StateBadTemplate;
                    }
                    return null;
                }
            }

            private string accession;
            public string Accession {
                get {
                    return accession;
                }
                set {
                    if (accession != value) {
                        accession = value;
                        RaisePropertyChanged("Accession");
                    }
                }
            }

            private string package;
            public string Package {
                get {
                    return package;
                }
                set {
                    if (package != value) {
                        package = value;
                        RaisePropertyChanged("Package");
                    }
                }
            }

            private NoahWebService.InventoryTaskPackageState state;
            public NoahWebService.InventoryTaskPackageState State {
                get {
                    return state;
                }
                set {
                    if (state != value) {
                        state = value;
                        RaisePropertyChanged("State");
                        // IconTemplate is derived from State, so it is notified as well.
                        RaisePropertyChanged("IconTemplate");
                    }
                }
            }

            private string notes;
            public string Notes {
                get {
                    return notes;
                }
                set {
                    if (notes != value) {
                        notes = value;
                        RaisePropertyChanged("Notes");
                    }
                }
            }

            private Guid? idPackageExtraction;
            public Guid? IdPackageExtraction {
                get {
                    return idPackageExtraction;
                }
                set {
                    if (idPackageExtraction != value) {
                        idPackageExtraction = value;
                        RaisePropertyChanged("IdPackageExtraction");
                    }
                }
            }

            private Guid? idLocation;
            public Guid? IdLocation {
                get {
                    return idLocation;
                }
                set {
                    if (idLocation != value) {
                        idLocation = value;
                        RaisePropertyChanged("IdLocation");
                    }
                }
            }

            private decimal weightG;
            /// <summary>
            /// Current weight in grams, which Load takes from the owner's kilogram value times
            /// 1000.
            /// </summary>
            public decimal WeightG {
                get {
                    return weightG;
                }
                set {
                    if (weightG != value) {
                        weightG = value;
                        RaisePropertyChanged("WeightG");
                    }
                }
            }

            private decimal? weightPerItem;
            /// <summary>
            /// Weight per envelope in grams, or null when the package has none.
            /// </summary>
            public decimal? WeightPerItem {
                get {
                    return weightPerItem;
                }
                set {
                    if (weightPerItem != value) {
                        weightPerItem = value;
                        RaisePropertyChanged("WeightPerItem");
                    }
                }
            }

            private decimal? items;
            public decimal? Items {
                get {
                    return items;
                }
                set {
                    if (items != value) {
                        items = value;
                        RaisePropertyChanged("Items");
                    }
                }
            }

            private bool isLocationChanged;
            public bool IsLocationChanged {
                get {
                    return isLocationChanged;
                }
                set {
                    if (isLocationChanged != value) {
                        isLocationChanged = value;
                        RaisePropertyChanged("IsLocationChanged");
                    }
                }
            }

            private bool isWeightChanged;
            public bool IsWeightChanged {
                get {
                    return isWeightChanged;
                }
                set {
                    if (isWeightChanged != value) {
                        isWeightChanged = value;
                        RaisePropertyChanged("IsWeightChanged");
                    }
                }
            }

            private string collection;
            public string Collection {
                get {
                    return collection;
                }
                set {
                    if (collection != value) {
                        collection = value;
                        RaisePropertyChanged("Collection");
                    }
                }
            }

            private DateTime? updatedAt;
            public DateTime? UpdatedAt {
                get {
                    return updatedAt;
                }
                set {
                    if (updatedAt != value) {
                        updatedAt = value;
                        RaisePropertyChanged("UpdatedAt");
                    }
                }
            }

            private Guid updatedBy;
            public Guid UpdatedBy {
                get {
                    return updatedBy;
                }
                set {
                    if (updatedBy != value) {
                        updatedBy = value;
                        RaisePropertyChanged("UpdatedBy");
                    }
                }
            }

            /// <summary>
            /// Fills the row from a task package, both when the task loads and after a save.
            /// </summary>
            internal void Load(NoahWebService.InventoryTaskPackage inventoryTaskPackage) {
                Package = inventoryTaskPackage.Package.CodeName;
                Collection = inventoryTaskPackage.Package.Collection;
                State = inventoryTaskPackage.State;
                Notes = inventoryTaskPackage.Notes;
                IdPackageExtraction = inventoryTaskPackage.PackageExtraction?.Id;
                UpdatedAt = inventoryTaskPackage.UpdatedAt;
                UpdatedBy = inventoryTaskPackage.UpdatedBy;
                IdLocation = inventoryTaskPackage.Package.IdLocation;
                // Set when the task package itself holds a location change, whatever the package's
                // own IdLocation is.
                IsLocationChanged = inventoryTaskPackage.IdLocation != null;
                WeightG = owner.GetCurrentWeight(inventoryTaskPackage) * 1000;
                Items = owner.GetCurrentItems(inventoryTaskPackage);
                WeightPerItem = inventoryTaskPackage.Package.WeightPerEnvelope * 1000;
                // True only when an extraction is attached and it is no longer new; it is false
                // when there is no extraction.
                IsWeightChanged = inventoryTaskPackage.PackageExtraction?.IsNew == false;
            }
        }
        #endregion
    }
}
