/*
 * Shows an accession's pedigree as a sequence of small items: filial label, backcross mark, parent
 * icons and codes, origin, and a nested origins label. The items come from cached accession data
 * or, when given, from a caller-supplied list. Changes to IdAccession or PreLoadedData after
 * loading, the Loaded event, or a change to WrapItems call Redraw. Redraw builds the list on a
 * background task, then shows it through one of two data templates, and a version counter drops
 * results from redraws that were superseded. Clicking a navigable accession item, or a
 * LoadAccession raised by a nested origins label, comes out as this control's LoadAccession event
 * carrying the accession id.
 */
namespace Dornebex.Noah.Portable.Controls.Accessions
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Dornebex.Noah.Lib.Tools;
    using Dornebex.Noah.Portable.Dialogs;
    using Dornebex.Noah.Portable.NoahWebService;

    public partial class AccessionPedigreeLabel : UserControl
    {
        #region DependYAccession
        /// <summary>
        /// Defaults to Guid.Empty, which together with a null PreLoadedData leaves the control
        /// blank. Changes made before the control is loaded do not redraw; UserControl_Loaded does
        /// the first draw.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IdAccessionProperty =
                  DependencyProperty.Register("IdAccession", // name
                  typeof(Guid), typeof(AccessionPedigreeLabel), new UIPropertyMetadata(
                             Guid.Empty, IdAccessionChangedCallBack
                  ));
        #endregion

        #region DependPreLoadedMethod
        /// <summary>
        /// When non-null, Redraw shows this list as it is and skips GetListItems, so IdAccession
        /// then has no effect on the items.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PreLoadedDataProperty =
                  DependencyProperty.Register("PreLoadedData", // name
                  typeof(List<object>), typeof(AccessionPedigreeLabel), new UIPropertyMetadata(
                             null, PreLoadedDataChangedCallBack
                  ));
        #endregion

        #region Variables
        /// <summary>
        /// Plain fields rather than dependency properties, so changing them does not redraw by
        /// itself; only wrapItems triggers a redraw, through its setter.
        /// </summary>
        private bool allowNavigate;
        private bool showAccessionFilial = true;
        private bool showParentalsFilial;
        private bool wrapItems = false;
        /// <summary>
        /// Incremented by each Redraw; a finished load whose captured number no longer matches is
        /// discarded.
        /// </summary>
        private int redrawVersion;
        #endregion

        #region dPedigreeLoadAccession
        //declare the delegate:
        public delegate void dPedigreeLoadAccession(Guid idAccession);

        // Declare the event using the delegate.
        public event dPedigreeLoadAccession LoadAccession;
        #endregion

        #region Constructor
        public AccessionPedigreeLabel()
        {
            InitializeComponent();
        }
        #endregion

        #region AllowNavigate
        /// <summary>
        /// Read by the hover and click handlers when they run, so a change applies there at once.
        /// Items already built keep the value that was passed into ItemOrigins when they were
        /// created.
        /// </summary>
        public bool AllowNavigate
        {
            get { return allowNavigate; }
            set { allowNavigate = value; }
        }
        #endregion

        #region ShowAccessionFilial
        /// <summary>
        /// Read only when Redraw runs; setting it alone leaves the current display unchanged until
        /// the next redraw.
        /// </summary>
        public bool ShowAccessionFilial
        {
            get { return showAccessionFilial; }
            set { showAccessionFilial = value; }
        }
        #endregion

        #region ShowParentalsFilial
        public bool ShowParentalsFilial
        {
            get { return showParentalsFilial; }
            set { showParentalsFilial = value; }
        }
        #endregion

        #region UserControl_Loaded
        /// <summary>
        /// The property callbacks skip redraws until IsLoaded is true, so this is where the first
        /// draw happens.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Redraw();
        }
        #endregion

        #region PreLoadedDataChangedCallBack
        private static void PreLoadedDataChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var ctr = (AccessionPedigreeLabel)d;

            // Dispatcher.Invoke runs the redraw synchronously on the control's own thread, which
            // Redraw needs because it touches UI elements.
            if (ctr.IsLoaded)
                ctr.Dispatcher.Invoke(new System.Action(() => { ctr.Redraw(); }));
        }
        #endregion

        #region IdAccessionChangedCallBack
        private static void IdAccessionChangedCallBack(System.Windows.DependencyObject property, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            //Safe variable, as we are subscribe we need to be sure that it will work
            var ctr = (AccessionPedigreeLabel)property;

            //This is the method we want to perform when Id change
            if (ctr.IsLoaded)
                ctr.Dispatcher.Invoke(new System.Action(() => { ctr.Redraw(); }));
        }
        #endregion

        #region IdAccession
        public Guid IdAccession
        {
            get { return (Guid)GetValue(IdAccessionProperty); }
            set { SetValue(IdAccessionProperty, value); }
        }
        #endregion

        #region PreLoadedData
        public List<object> PreLoadedData
        {
            get { return (List<object>)GetValue(PreLoadedDataProperty); }
            set { SetValue(PreLoadedDataProperty, value); }
        }
        #endregion

        #region WrapItems
        public bool WrapItems
        {
            get
            {
                return wrapItems;
            }
            set
            {
                // Redraws only on an actual change. The value both picks the WrapItems or
                // NoWrapItems template and is passed to GetListItems, where it ends up in
                // ItemOrigins.
                if (wrapItems != value)
                {
                    wrapItems = value;
                    Redraw();
                }
            }
        }
        #endregion

        #region Redraw
        /// <summary>
        /// Clears the current content, takes a new version number, and returns early if there is
        /// nothing to show. Otherwise it loads items in a background task, then hands the display
        /// step to Global.Action.
        /// </summary>
        private void Redraw()
        {
            // In the designer nothing is cleared or loaded.
            if (Global.IsInDesignMode)
                return;

            // Reset control. Hide loading message and content controler.
            lblLoading.Visibility = System.Windows.Visibility.Collapsed;
            ctrContent.Visibility = Visibility.Collapsed;
            ctrContent.Content = null;
            ctrContent.ContentTemplate = null;

            // Each redraw supersedes any load still running from an earlier one.
            var version = ++redrawVersion;

            // If no accession do not continue
            if (IdAccession == Guid.Empty && PreLoadedData == null)
                return;

            // Property values are copied on the calling thread; dependency properties can only be
            // read from the dispatcher thread that owns the control, and the task runs elsewhere.
            var viewModel = new myViewModel();
            var preLoadedData = PreLoadedData;
            var idAccession = IdAccession;
            var aShowAccessionFilial = ShowAccessionFilial;
            var aShowParentalsFilial = ShowParentalsFilial;

            // The loading label is shown even for preloaded data, until the continuation replaces
            // it.
            lblLoading.Visibility = System.Windows.Visibility.Visible;

            // The continuation does not inspect t. If GetListItems throws, the continuation still
            // runs and shows the view model with its initial empty list.
            System.Threading.Tasks.Task.Run(
                 () =>
                 {
                     // Load items
                     if (preLoadedData == null)
                         viewModel.ListItems = GetListItems(idAccession, wrapItems, allowNavigate, aShowAccessionFilial, aShowParentalsFilial);
                     else
                         viewModel.ListItems = preLoadedData;
                 }).
                 ContinueWith(
                       t =>
                       {
                           Global.Action(() =>
                           {
                               // Example: redraw A takes version 1, then redraw B takes version 2
                               // before A's load ends; A's continuation sees 2 and returns, so
                               // only B's items are shown.
                               if (version != redrawVersion)
                                   return;

                               // Display label one time all the work has been completed.
                               ctrContent.ContentTemplate = Resources[WrapItems ? "WrapItems" : "NoWrapItems"] as DataTemplate;

                               ctrContent.Content = viewModel;
                               lblLoading.Visibility = System.Windows.Visibility.Collapsed;
                               ctrContent.Visibility = Visibility.Visible;
                           });
                       }
                );
        }
        #endregion

        #region GetListItems
        // Create item lists
        public static List<object> GetListItems(Guid idAccession, bool wrapItems, bool allowNavigate, bool showAccessionFilial, bool showParentalsFilial)
        {
            // Create item lists
            var listItems = new List<object>();

            // Items are appended in a fixed order: accession filial label, BC mark, parents or
            // previous accession, origin, origins list. The filial label is added only when it is
            // non-empty, with a trailing space.
            if (showAccessionFilial && !string.IsNullOrEmpty(CacheObject.LoadAccession(idAccession)?.FilialLabel))
                listItems.Add(new ItemLabel { Text = CacheObject.LoadAccession(idAccession)?.FilialLabel + " ", FontWeight = FontWeights.Bold });

            // If no pedigree info is found, the result holds at most the filial label.
            var lAccession = CacheObject.LoadAccessionPedigreeInfo(idAccession);

            if (lAccession != null)
            {
                if (lAccession != null)
                {
                    if (lAccession != null)
                    {
                        // Create BC mark if exists
                        if (lAccession.Backcross.HasValue && lAccession.Backcross.Value > 0)
                            listItems.Add(new ItemLabel { Text = "BC" + lAccession.Backcross.Value.ToString(), FontWeight = FontWeights.Bold });

                        // Create Parental
                        if (lAccession.IdAccessionFemale != null ||
                            lAccession.IdAccessionMale != null)
                        {
                            // This branch also covers one parent being null and the other set,
                            // because null differs from any id. Example: a female id with no male
                            // id gives the female icon and code, then the male icon with code "?"
                            // and Id Guid.Empty, which hover and click ignore.
                            if (lAccession.IdAccessionFemale != lAccession.IdAccessionMale)
                            {
                                // A space separates the parents only from items already added, so
                                // it never leads the list.
                                if (listItems.Count > 0)
                                    listItems.Add(new ItemSpace());

                                listItems.Add(new ItemIcon { Image = "/NoahPortable;component/Resources/Female.png" });

                                var Code = lAccession?.AccessionFemaleCode ?? "?";

                                // Check if accession had origin
                                if (showParentalsFilial)
                                {
                                    // With a parent found, a filial label L and code C become "L
                                    // C"; if the parent is not in the cache, the code stays as it
                                    // is.
                                    Accession femaleAccession = CacheObject.LoadAccession(lAccession.IdAccessionFemale ?? Guid.Empty);

                                    if (femaleAccession != null)
                                        Code = string.Format("{0} {1}", femaleAccession.FilialLabel, Code);
                                }

                                listItems.Add(new ItemAccession { Id = lAccession.IdAccessionFemale ?? Guid.Empty, Code = Code });
                                listItems.Add(new ItemIcon { Image = "/NoahPortable;component/Resources/Male.png" });

                                string CodeM = lAccession?.AccessionMaleCode ?? "?";
                                // Check if accession had origin
                                if (showParentalsFilial)
                                {
                                    Accession maleAccession = CacheObject.LoadAccession(lAccession?.IdAccessionMale ?? Guid.Empty);

                                    if (maleAccession != null)
                                        CodeM = string.Format("{0} {1}", maleAccession.FilialLabel, CodeM);
                                }

                                listItems.Add(new ItemAccession { Id = lAccession?.IdAccessionMale ?? Guid.Empty, Code = CodeM });
                            }
                            else if (lAccession.IdAccessionFemale != null &&
                                     lAccession.IdAccessionMale != null &&
                                     lAccession.IdAccessionFemale == lAccession.IdAccessionMale)
                            {
                                // Here both parents are the same accession, shown once after the
                                // Previous icon. Its code is left empty when that accession is
                                // also the origin, whose code is shown by the origin item added
                                // below.
                                if (listItems.Count > 0)
                                    listItems.Add(new ItemSpace());

                                listItems.Add(new ItemIcon { Image = "/NoahPortable;component/Resources/Previous.png" });
                                listItems.Add(new ItemAccession { Id = lAccession.IdAccessionFemale ?? Guid.Empty, Code = lAccession.IdOriginAccession == lAccession.IdAccessionFemale ? string.Empty : lAccession?.AccessionFemaleCode ?? string.Empty });
                            }
                        }

                        // Create Origin
                        if (lAccession.IdOriginAccession != null)
                        {
                            // An origin item needs both an id and a code; an id without a code
                            // adds nothing.
                            if (lAccession.OriginAccessionCode != null)
                            {
                                listItems.Add(new ItemIcon { Image = "/NoahPortable;component/Resources/Origin.png" });
                                listItems.Add(new ItemAccession { Id = lAccession.IdOriginAccession ?? Guid.Empty, Code = lAccession.OriginAccessionCode });
                            }
                        }
                    }

                    // For any company whose Id differs from this fixed value, an ItemOrigins is
                    // appended. It carries the origins list and the wrap and navigate settings for
                    // the nested origins label's template.
                    if (Global.Company.Id != Guid.Parse("692512C3-133D-4DCC-AC4F-43F7CFA7FEE2"))
                    {
                        bool needSave;

                        // Create Origins
                        listItems.Add(
                             new ItemOrigins
                             {
                                 IdAccession = idAccession,
                                 WrapItems = wrapItems,
                                 AllowNavigate = allowNavigate,
                                 Origins = CacheObject.ListAccessionOrigins(idAccession, out needSave, false).ToList()
                             }
                        );
                    }
                }
            }

            return listItems;
        }
        #endregion

        #region AccessionOriginsLabel_LoadAccession
        /// <summary>
        /// Forwards a navigation request from the nested origins label as this control's own
        /// LoadAccession.
        /// </summary>
        private void AccessionOriginsLabel_LoadAccession(Guid idAccession)
        {
            RaiseLoadAccession(idAccession);
        }
        #endregion

        #region OriginsLabel_Loaded
        /// <summary>
        /// The origins label stands in a template, so its LoadAccession is hooked as it loads.
        /// </summary>
        private void OriginsLabel_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender is the Border from the origins template, and its Child is the nested
            // label. Removing the handler before adding it keeps a single subscription when Loaded
            // fires more than once for the same label.
            var label = (AccessionOriginsLabel)((Border)sender).Child;
            label.LoadAccession -= AccessionOriginsLabel_LoadAccession;
            label.LoadAccession += AccessionOriginsLabel_LoadAccession;
        }
        #endregion

        #region RaiseLoadAccession
        /// <summary>
        /// The one place LoadAccession is raised; if no handler is attached, nothing happens.
        /// </summary>
        protected virtual void RaiseLoadAccession(Guid idAccession)
        {
            LoadAccession?.Invoke(idAccession);
        }
        #endregion

        #region Label_MouseEnter, Label_MouseLeave, Label_MouseLeftButtonUp
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            var lbl = sender as TextBlock;

            // Only items that a click would navigate are underlined: navigation allowed, an
            // ItemAccession, and a non-empty id.
            if (AllowNavigate && lbl.DataContext is ItemAccession itemAccession && itemAccession.Id != Guid.Empty)
                lbl.TextDecorations = TextDecorations.Underline;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            var lbl = sender as TextBlock;
            // Always clears, so an underline added on enter never remains after the pointer
            // leaves.
            lbl.TextDecorations = null;
        }

        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on items with Guid.Empty, such as a missing parent shown as "?", are ignored.
            if (AllowNavigate)
            {
                if (sender is TextBlock lbl)
                {
                    if (lbl.DataContext is ItemAccession itemAccession)
                    {
                        if (itemAccession.Id == Guid.Empty)
                            return;

                        RaiseLoadAccession(itemAccession.Id);
                    }
                }
            }
        }
        #endregion

        #region Item definition
        /// <summary>
        /// With MemberSerialization.OptIn, Json.NET writes only members marked JsonProperty on
        /// these item classes.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ItemLabel
        {
            [JsonProperty]
            public string Text { get; set; }

            [JsonProperty]
            public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ItemAccession
        {
            [JsonProperty]
            public Guid Id { get; set; }

            [JsonProperty]
            public string Code { get; set; }

            [JsonProperty]
            public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        }

        /// <summary>
        /// Carries no data; its type alone makes the template selector pick the spacing template.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ItemSpace
        {
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ItemIcon
        {
            [JsonProperty]
            public string Image { get; set; }
        }
        [JsonObject(MemberSerialization.OptIn)]
        public class ItemOrigins
        {
            [JsonProperty]
            public Guid IdAccession { get; set; }

            [JsonProperty]
            public bool WrapItems { get; set; }

            [JsonProperty]
            public bool AllowNavigate { get; set; }

            /// <summary>
            /// Origins go through the converter defined on CharacterizationDialogViewModel instead
            /// of the default Json.NET handling.
            /// </summary>
            [JsonProperty]
            [JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
            public List<AccessionOrigin> Origins { get; set; }
        }
        #endregion

        /// <summary>
        /// Set as the content of the chosen template. Redraw fills ListItems before assigning the
        /// model, so the template first binds to the finished list.
        /// </summary>
        public class myViewModel : BaseModel
        {
            private List<object> listItems;

            public myViewModel()
            {
                // Starts as an empty list, which is what is shown if loading fails.
                ListItems = new List<object>();
            }

            public List<object> ListItems
            {
                get
                {
                    return listItems;
                }
                set
                {
                    // PropertyChanged is raised only when a different list reference is assigned,
                    // not when an existing list is modified.
                    if (listItems != value)
                    {
                        listItems = value;
                        RaisePropertyChanged("ListItems");
                    }
                }
            }
        }
    }
}
