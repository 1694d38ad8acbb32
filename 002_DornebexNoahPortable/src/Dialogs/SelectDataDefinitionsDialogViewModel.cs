/*
 * Drives a WPF dialog in which the user checks data definitions, shown grouped by data group, for
 * one chosen scope. Choosing a scope fills IdScopes and AccessionTypes and, unless IsLoading is
 * set, calls ReloadDataGroups. That method loads definitions asynchronously from CacheObject,
 * drops disabled and role-hidden groups, rebuilds ListDataGroups through Global.ActionAsync, then
 * rebuilds the profile context menu. IsLoading starts true, so no reload happens until it is
 * cleared, as ReloadSelectorInfo does on exit. Configured profiles become a nested menu whose
 * items replace the current check states, and the OK and Cancel commands end the dialog by setting
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;
using static Dornebex.Noah.Portable.Tools.NoahFiles;

namespace Dornebex.Noah.Portable.Dialogs
    {
    public class SelectDataDefinitionsDialogViewModel : BaseModel
        {
        /// <summary>
        /// Compared by reference in the setter, so assigning a fresh array with the same ids still
        /// raises the change.
        /// </summary>
        Guid[] idScopes;
        public Guid[] IdScopes
            {
            get
                {
                return idScopes;
                }
            set
                {
                if (idScopes != value)
                    {
                    idScopes = value;
                    RaisePropertyChanged(nameof(IdScopes));
                    }
                }
            }

        ScopeType scopeType;
        public ScopeType ScopeType
            {
            get
                {
                return scopeType;
                }
            set
                {
                if (scopeType != value)
                    {
                    scopeType = value;
                    RaisePropertyChanged(nameof(ScopeType));
                    }
                }
            }

        AccessionType[] accessionTypes;
        public AccessionType[] AccessionTypes
            {
            get
                {
                return accessionTypes;
                }
            set
                {
                if (accessionTypes != value)
                    {
                    accessionTypes = value;
                    RaisePropertyChanged(nameof(AccessionTypes));
                    }
                }
            }

        /// <summary>
        /// Not observed: a new value takes effect only when ReloadSelectorInfo runs.
        /// </summary>
        public MultiScopesSelectorInfo SelectorInfo { get; set; }

        MultiScopesSelectorInfoItem selectedScope;
        public MultiScopesSelectorInfoItem SelectedScope
            {
            get
                {
                return selectedScope;
                }
            set
                {
                if (selectedScope != value)
                    {
                    selectedScope = value;

                    // A null selection keeps the previous IdScopes and AccessionTypes and starts
                    // no reload.
                    if (selectedScope != null)
                        {
                        IdScopes = new Guid[] { selectedScope.IdScope };
                        AccessionTypes = selectedScope.AccessionTypes;

                        // Skipped while IsLoading is set, which stops a reload from starting
                        // inside ReloadSelectorInfo or while another load is still running.
                        if (!IsLoading)
                            ReloadDataGroups();
                        }

                    RaisePropertyChanged(nameof(SelectedScope));
                    }
                }
            }

        bool? dialogResult;
        public bool? DialogResult
            {
            get
                {
                return dialogResult;
                }
            set
                {
                if (dialogResult != value)
                    {
                    dialogResult = value;
                    RaisePropertyChanged(nameof(DialogResult));
                    }
                }
            }

        ObservableCollection<SelectDataDefinitionsDialogDataGroupItem> listDataGroups;
        public ObservableCollection<SelectDataDefinitionsDialogDataGroupItem> ListDataGroups
            {
            get
                {
                return listDataGroups;
                }
            set
                {
                if (listDataGroups != value)
                    {
                    listDataGroups = value;
                    RaisePropertyChanged(nameof(ListDataGroups));
                    // OK's enabled state is computed from this list, so it is re-evaluated
                    // whenever the list instance is swapped.
                    OkCommand.RaiseCanExecuteChanged();
                    }
                }
            }

        /// <summary>
        /// Starts true so scope changes made while the dialog is being set up do not trigger
        /// ReloadDataGroups.
        /// </summary>
        bool isLoading = true;
        public bool IsLoading
            {
            get
                {
                return isLoading;
                }
            set
                {
                if (isLoading != value)
                    {
                    isLoading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                    }
                }
            }

        bool profilesIsEnabled;
        public bool ProfilesIsEnabled
            {
            get
                {
                return profilesIsEnabled;
                }
            set
                {
                if (profilesIsEnabled != value)
                    {
                    profilesIsEnabled = value;
                    RaisePropertyChanged(nameof(ProfilesIsEnabled));
                    }
                }
            }

        bool profilesIsVisible;
        public bool ProfilesIsVisible
            {
            get
                {
                return profilesIsVisible;
                }
            set
                {
                if (profilesIsVisible != value)
                    {
                    profilesIsVisible = value;
                    RaisePropertyChanged(nameof(ProfilesIsVisible));
                    }
                }
            }

        bool scopesIsVisible;
        public bool ScopesIsVisible
            {
            get
                {
                return scopesIsVisible;
                }
            set
                {
                if (scopesIsVisible != value)
                    {
                    scopesIsVisible = value;
                    RaisePropertyChanged(nameof(ScopesIsVisible));
                    }
                }
            }

        List<MenuItem> profilesContextMenu;
        public List<MenuItem> ProfilesContextMenu
            {
            get
                {
                return profilesContextMenu;
                }
            set
                {
                if (profilesContextMenu != value)
                    {
                    profilesContextMenu = value;
                    RaisePropertyChanged(nameof(ProfilesContextMenu));
                    }
                }
            }

        /// <summary>
        /// When set, gives each definition item its initial check state by id during
        /// ReloadDataGroups; when null, items keep the state they have on creation.
        /// </summary>
        public Func<Guid, bool> OverrideIsChecked { get; set; }

        public SimpleCommand SelectAllCommand { get; set; }

        public SimpleCommand SelectNoneCommand { get; set; }

        public SimpleCommand OkCommand { get; set; }

        public SimpleCommand CancelCommand { get; set; }

        public SimpleCommand OpenDocumentationCommand { get; set; }

        public SelectDataDefinitionsDialogViewModel()
            {
            scopeType = ScopeType.Characterization;

            listDataGroups = new ObservableCollection<SelectDataDefinitionsDialogDataGroupItem>();

            // Any null along the chain makes the lifted comparison false, so the profiles button
            // shows only when at least one profile is configured.
            if (Global.Company?.Configuration?.DataDefinitionProfiles?.List?.Length > 0)
                ProfilesIsVisible = true;
            else
                ProfilesIsVisible = false;

            SelectAllCommand = new SimpleCommand(
                obj =>
                {
                    return true;
                },
                obj =>
                {
                    // Sets the check state of every group item in the current list.
                    foreach (SelectDataDefinitionsDialogDataGroupItem dataGroup in listDataGroups)
                        dataGroup.IsChecked = true;
                    }
                );

            SelectNoneCommand = new SimpleCommand(
                obj =>
                {
                    return true;
                },
                obj =>
                {
                    foreach (SelectDataDefinitionsDialogDataGroupItem dataGroup in listDataGroups)
                        dataGroup.IsChecked = false;
                    }
            );

            OkCommand = new SimpleCommand(
                obj =>
                {
                    // A group whose IsChecked is null counts as checked, so OK stays enabled while
                    // any group is checked or null; with no groups it is disabled.
                    return ListDataGroups.Where(x => x.IsChecked.GetValueOrDefault(true)).Any();
                },
                obj =>
                {
                    DialogResult = true;
                    }
            );

            CancelCommand = new SimpleCommand(
                obj =>
                {
                    return true;
                },
                obj =>
                {
                    DialogResult = false;
                    }
            );

            OpenDocumentationCommand = new SimpleCommand(
                obj =>
                {
                    return true;
                },
                obj =>
                {
                    // Only definition items carry a documentation directory; any other parameter
                    // does nothing.
                    if (obj is SelectDataDefinitionsDialogDataDefinitionItem item)
                    {
                        Guid[] ids;
                        try
                        {
                            // A service fault while listing the directory is shown to the user and
                            // aborts the open.
                            ids = CacheObject.ListFiles(item.IdDirectory.Value);
                        }
                        catch (System.ServiceModel.FaultException ex)
                        {
                            NoahMessageBox.Show(ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                            return;
                        }
                        // Documentation opens only when the directory holds exactly one file;
                        // none, several or a null result do nothing.
                        if (ids?.Length == 1)
                        {
                            FileTask task = new FileTask() { IdFile = ids[0], Type = TypeFileData.File, Version = 0 };
                            NoahFiles.OpenFromCache(task);
                        }
                    }
                }
            );
            }

        /// <summary>
        /// Lazily walks every definition of every group in display order, reading ListDataGroups at
        /// enumeration time.
        /// </summary>
        public IEnumerable<SelectDataDefinitionsDialogDataDefinitionItem> ListAll()
            {
            foreach (var dataGroup in ListDataGroups)
                {
                foreach (var dataDefinition in dataGroup.DataDefinitions)
                    yield return dataDefinition;
                }
            }

        /// <summary>
        /// Loads each checked definition from CacheObject to read its position and name, then
        /// orders across all groups by CompanyData.Position and Name, ignoring group order. For
        /// example, a checked definition at position 5 in the first group and one at position 1 in
        /// the second return the second id first.
        /// </summary>
        public Guid[] ListSelecteds()
            {
            List<DataDefinition> res = new List<DataDefinition>();

            foreach (var dataGroup in ListDataGroups)
                {
                foreach (var dataDefinition in dataGroup.DataDefinitions)
                    {
                    if (dataDefinition.IsChecked)
                        res.Add(CacheObject.LoadDataDefinition(dataDefinition.Id));
                    }
                }

            var result = res
                .OrderBy(x => x.CompanyData.Position)
                .ThenBy(x => x.Name)
                .Select(x => x.Id)
                .ToArray();

            return result;
            }

        /// <summary>
        /// Rebuilds ListDataGroups for the current IdScopes, ScopeType and AccessionTypes. It
        /// returns at once while IsLoading is set, so only one load runs at a time, and it sets
        /// IsLoading itself until the load task finishes.
        /// </summary>
        public async void ReloadDataGroups()
            {
            if (IsLoading) return;

            await Global.ActionAsync(() =>
            {
                // Cleared before the scope check, so a selection without ids leaves an empty
                // dialog rather than the previous groups.
                ListDataGroups.Clear();
            });

            if (IdScopes == null || IdScopes.Length == 0)
                return;

            IsLoading = true;

            // Groups are built into a separate collection and assigned at the end, so the public
            // list changes only once per load.
            await CacheObject.ListDataGroupLoadedAsync(IdScopes, ScopeType, AccessionTypes, async (list, ex) =>
                {
                ObservableCollection<SelectDataDefinitionsDialogDataGroupItem> finalListDataGroups = new ObservableCollection<SelectDataDefinitionsDialogDataGroupItem>();

                await Global.ActionAsync(() =>
                {
                    ListDataGroups.Clear();
                    // Drops the property dependencies registered for the old group items before
                    // new ones are added.
                    OkCommand.ClearDependencies();
                });

                // Definitions belonging to disabled data groups are removed before any grouping.
                list = list.Where(x => x.CompanyData.DataGroup.Enabled).ToArray();

                // we hide the data groups where the role user is into the hidden list
                try
                    {
                    // A group is hidden only when every role of the current user appears in its
                    // IdRoles. For example, a user with roles A and B and a hidden entry listing
                    // only A counts 1 of 2 and still sees the group; a user with no roles counts 0
                    // of 0 and has it hidden.
                    List<Guid> hiddenDataGroupIds = new List<Guid>();
                    if (Global.Company?.Configuration?.HiddenDataGroups?.List?.Length > 0)
                        {
                        foreach (var hiddenDataGroup in Global.Company.Configuration.HiddenDataGroups.List)
                            {
                            Int32 toHide = 0;
                            foreach (var idRole in Global.User.IdRoles)
                                {
                                if (hiddenDataGroup.IdRoles.Where(x => x == idRole).Any())
                                    toHide++;
                                }

                            if (toHide == Global.User.IdRoles.Length)
                                {
                                hiddenDataGroupIds.Add(hiddenDataGroup.IdDataGroup);
                                }
                            }
                        }

                    List<DataDefinition> tmp = new List<DataDefinition>();
                    foreach (DataDefinition dataDefinition in list)
                        {
                        if (!hiddenDataGroupIds.Where(x => x == dataDefinition.CompanyData.IdDataGroup).Any())
                            tmp.Add(dataDefinition);
                        }
                    list = tmp.ToArray();
                    }
                catch (Exception ex2)
                    {
                    // On any failure the full exception text is shown and loading goes on with the
                    // definitions as filtered so far.
                    NoahMessageBox.Show(ex2.ToString(), NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                    }

                // Groups are ordered by Ordinal then Name and deduplicated with Distinct over the
                // group objects taken from each definition.
                if (list != null && list.Length > 0)
                    {
                    // We create the data groups
                    foreach (var dataGroup in list
                                                .OrderBy(x => x.CompanyData.DataGroup.Ordinal)
                                                .ThenBy(x => x.CompanyData.DataGroup.Name)
                                                .Select(x => x.CompanyData.DataGroup)
                                                .Distinct())
                        {
                        await Global.ActionAsync(() =>
                        {
                            // A transparent group color is stored as a null brush.
                            SelectDataDefinitionsDialogDataGroupItem groupItem = new SelectDataDefinitionsDialogDataGroupItem()
                            {
                                Id = dataGroup.Id,
                                Name = dataGroup.Name,
                                AccessionTypes = dataGroup.AccessionTypes,
                                UIColorBrush = dataGroup.UIColor == Colors.Transparent ? null : dataGroup.UIColorBrush,
                                IsChecked = false
                            };

                            // Registers the group's IsChecked so OkCommand re-evaluates whether it
                            // can run whenever that group's state changes.
                            OkCommand.AddPropertyDependency(nameof(SelectDataDefinitionsDialogDataGroupItem.IsChecked), groupItem);

                            finalListDataGroups.Add(groupItem);

                            groupItem.DataDefinitions.Clear();

                            // Definitions of this group are listed by Position then Name; those
                            // whose company data is disabled are skipped even though their group
                            // is enabled.
                            foreach (var dataDefinition in list
                                                                .Where(x => x.CompanyData.IdDataGroup == dataGroup.Id)
                                                                .OrderBy(x => x.CompanyData.Position)
                                                                .ThenBy(x => x.Name))
                                {
                                if (dataDefinition.CompanyData.Enabled)
                                    {

                                    SelectDataDefinitionsDialogDataDefinitionItem item = new SelectDataDefinitionsDialogDataDefinitionItem()
                                    {
                                        Id = dataDefinition.Id,
                                        Name = dataDefinition.Name,
                                        Type = dataDefinition.Type,
                                        IdDirectory = dataDefinition?.CompanyData?.IdDirectory,
                                        OpenDocumentationCommand = OpenDocumentationCommand,
                                    };

                                    if (OverrideIsChecked != null)
                                        {
                                        item.IsChecked = OverrideIsChecked(dataDefinition.Id);
                                        }

                                    // Every later check change on the item recomputes the
                                    // selection through Item_CheckedChanged.
                                    item.CheckedChanged += Item_CheckedChanged;

                                    groupItem.AppendDataDefinition(item);
                                    }
                                }

                            // Runs after all definitions are appended, once any initial states
                            // from OverrideIsChecked are in place.
                            groupItem.UpdateIsChecked();

                            Item_CheckedChanged(null, null);
                            });
                        }
                    }


                await Global.ActionAsync(() =>
                    {
                    // Assigning through the property raises the change notification and refreshes
                    // OkCommand in one step.
                    ListDataGroups = finalListDataGroups;
                    });

                // reload profiles
                ReloadProfiles();
                }).ContinueWith(async t =>
                {
                    // Runs when the load task finishes, whether it succeeded or faulted, so later
                    // scope changes can reload again.
                    await Global.ActionAsync(() =>
                    {
                        IsLoading = false;
                    });
                });
            }

        /// <summary>
        /// Recomputes the selection with ListSelecteds, which loads every checked definition from
        /// CacheObject on each call.
        /// </summary>
        private void Item_CheckedChanged(object sender, EventArgs e)
            {
            var guids = ListSelecteds();
            Int32 count = guids?.Length ?? 0;
            }

        #region profiles

        /// <summary>
        /// Rebuilds the profile menu through Global.Action from the profiles GetProfiles returns
        /// for the ids of the definitions now listed. Each profile name is a slash-separated path
        /// turned into nested menu items, and the profile is stored in the last item's Tag for the
        /// click handler.
        /// </summary>
        private void ReloadProfiles()
            {
            Global.Action(() =>
            {
                MenuItem root = new MenuItem();

                var listProfile = Global.Company?.Configuration?.DataDefinitionProfiles?.GetProfiles(ListAll().Select(x => x.Id));
                if (listProfile != null && listProfile.Count > 0)
                    {
                    Dictionary<string, MenuItem> allMenuItems = new Dictionary<string, MenuItem>();

                    foreach (var profile in listProfile)
                        {
                        // Empty segments are dropped, so a name such as "A//B/" yields the two
                        // segments A and B.
                        var parts = profile.Name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                        var currentItem = BuildMenuProfilePath(allMenuItems, parts, root.Items);

                        currentItem.Tag = profile;

                        // Only profiles sharing at least one id with the listed definitions get a
                        // click handler; others still appear but do nothing when clicked.
                        bool enabled = false;
                        foreach (var item in ListAll())
                            {
                            if (profile.HasIdDataDefinition(item.Id))
                                {
                                enabled = true;
                                break;
                                }
                            }

                        if (enabled)
                            {
                            currentItem.Click += btnProfileContextMenu_MenuItem_Click;
                            }
                        }
                    }

                // With no profile items a disabled placeholder is added so the menu is not empty.
                if (root.Items.Count == 0)
                    {
                    MenuItem item = new MenuItem()
                        {
                        Header = "No profile defined",
                        Height = (Application.Current.Resources["UserMinimumSize"] as Double?).GetValueOrDefault(),
                        StaysOpenOnClick = false,
                        IsEnabled = false
                        };

                    root.Items.Add(item);
                    }

                // Top-level items of the temporary root are copied into the plain list exposed as
                // ProfilesContextMenu.
                List<MenuItem> menuItems = new List<MenuItem>();
                for (Int32 i = 0; i < root.Items.Count; i++)
                    {
                    if (root.Items[i] is MenuItem item)
                        menuItems.Add(item);
                    }

                ProfilesIsEnabled = menuItems.Count > 0;
                ProfilesContextMenu = menuItems;
            });
            }

        /// <summary>
        /// Walks or creates one menu level per segment and returns the item for the last segment.
        /// Paths are keyed as "/A/B" from trimmed segments, and only intermediate levels are
        /// cached: for [A, B], "/A" is created, cached and added to items, then "/A/B" is created
        /// under it and returned uncached. A later profile A/C reuses "/A", and a later profile A
        /// gets that cached node back.
        /// </summary>
        private MenuItem BuildMenuProfilePath(Dictionary<string, MenuItem> menuItems, String[] parts, ItemCollection items)
            {
            ItemCollection itemCollection = items;

            var path = String.Empty;
            MenuItem result = null;

            for (Int32 i = 0; i < parts.Length; i++)
                {
                path += "/" + parts[i].Trim();

                MenuItem itemX;

                if (menuItems.ContainsKey(path))
                    {
                    result = menuItems[path];
                    itemCollection = menuItems[path].Items;
                    }
                else
                    {
                    itemX = new MenuItem()
                        {
                        Header = parts[i].Trim(),
                        Height = (Application.Current.Resources["UserMinimumSize"] as Double?).GetValueOrDefault(),
                        StaysOpenOnClick = false,
                        };
                    result = itemX;

                    // The last level is not cached, so two profiles with the same full name each
                    // get their own item.
                    if (i < parts.Length - 1)
                        menuItems.Add(path, result);

                    itemCollection.Add(itemX);

                    itemCollection = itemX.Items;
                    }
                }

            return result;
            }

        /// <summary>
        /// Replaces the whole selection: each listed definition is checked exactly when the clicked
        /// profile contains it, so checks outside the profile are cleared.
        /// </summary>
        private void btnProfileContextMenu_MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
            {
            if (sender is MenuItem item)
                {
                foreach (var dataDefinition in ListAll())
                    {
                    dataDefinition.IsChecked = ((DataDefinitionProfile)item.Tag).HasIdDataDefinition(dataDefinition.Id);
                    }
                }
            }

        #endregion

        #region external calls

        /// <summary>
        /// Returns selected definition ids without opening the dialog, reading each definition's
        /// check state from UICache under a key built from its id in "N" format; a missing entry
        /// counts as unchecked. Unlike ReloadDataGroups it applies no enabled or hidden-group
        /// filtering, and it orders by Position then Name as ListSelecteds does.
        /// </summary>
        internal static Guid[] GetDataDefinitionsSelecteds(Guid[] idScopes, ScopeType scopeType, AccessionType[] accessionTypes)
            {
            List<DataDefinition> res = new List<DataDefinition>();

            Guid[] idDataGroup = CacheObject.ListDataGroup(idScopes, scopeType, accessionTypes);
            if (idDataGroup != null && idDataGroup.Length > 0)
                {
                foreach (var id in idDataGroup)
                    {
                    Guid[] idDataDefinition = CacheObject.ListDataDefinition(id);
                    if (idDataDefinition != null && idDataDefinition.Length > 0)
                        {
                        foreach (var idD in idDataDefinition)
                            {
                            bool isChecked = UICache.Get<bool?>($"SelectDataDefinitionsDialogDataDefinitionItem.IsChecked.{idD.ToString("N")}").GetValueOrDefault();

                            if (isChecked)
                                res.Add(CacheObject.LoadDataDefinition(idD));
                            }
                        }
                    }
                }

            var result = res
                .OrderBy(x => x.CompanyData.Position)
                .ThenBy(x => x.Name)
                .Select(x => x.Id)
                .ToArray();

            return result;
            }

        /// <summary>
        /// Chooses SelectedScope while IsLoading is set, so the selection change itself does not
        /// start ReloadDataGroups; the finally block clears IsLoading even if selection throws.
        /// </summary>
        internal void ReloadSelectorInfo()
            {
            IsLoading = true;
            try
                {
                if (SelectorInfo != null)
                    {
                    // The scope list is shown only when more than one scope has a non-empty id.
                    ScopesIsVisible = SelectorInfo?.ListScopes?.Where(x => x.IdScope != Guid.Empty).Count() > 1;

                    // A selection still in the list is kept; otherwise the first entry is picked
                    // when the list is shown, the last when it is hidden. For example, scopes
                    // [empty id, X] count one real scope, so the list is hidden and X is selected.
                    if (SelectedScope == null || !SelectorInfo.ListScopes.Any(x => x == SelectedScope))
                        {
                        if (ScopesIsVisible)
                            SelectedScope = SelectorInfo?.ListScopes?.FirstOrDefault();
                        else
                            SelectedScope = SelectorInfo?.ListScopes?.LastOrDefault();
                        }
                    }
                else
                    {
                    // With no selector info the selection is cleared, which leaves IdScopes and
                    // AccessionTypes unchanged.
                    ScopesIsVisible = false;
                    SelectedScope = null;
                    }
                }
            finally
                {
                IsLoading = false;
                }
            }

        #endregion

        /// <summary>
        /// Scopes offered by the dialog's scope selector.
        /// </summary>
        public class MultiScopesSelectorInfo
            {
            public List<MultiScopesSelectorInfoItem> ListScopes { get; set; }
            }

        /// <summary>
        /// One selectable scope; choosing it copies IdScope and AccessionTypes into the view model.
        /// </summary>
        public class MultiScopesSelectorInfoItem
            {
            public Guid IdScope { get; set; }
            public String Name { get; set; }
            public String SubName { get; set; }
            public AccessionType[] AccessionTypes { get; set; }
            }
        }
    }
