/*
 * Drives a WPF photo gallery window with a thumbnail strip, an image canvas with zoom-and-pan and
 * an annotation editor, and two bars that can hide themselves. When the DataContext changes, the
 * window subscribes to the view model. A change of SelectedItem moves the subscription to the new
 * gallery item, and a change of that item's Image moves it to the new image. When the image is
 * loaded, the canvas controls are sized to its pixel dimensions and the zoom is reset. Each
 * handler accepts null event args to mean "resync everything", and the code uses that to hand
 * state across on every rewire. Boolean flags track bar animations so that show and hide requests
 * do not stack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using Dornebex.Noah.Portable.Tools.Behavior;
using System.ComponentModel;

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    /// <summary>
    /// Interaction logic for Dialog.xaml
    /// </summary>
    public partial class Dialog : Window
    {
        /// <summary>
        /// Set by the Show and ShowDialog overloads below and read in Window_Closing, because WPF
        /// throws InvalidOperationException when DialogResult is set on a window not shown modally.
        /// </summary>
        public bool IsModal { get; private set; }

        /// <summary>
        /// Returns null when DataContext holds anything other than a DialogViewModel. The setter
        /// assigns only a different instance, so DataContextChanged, and with it all the event
        /// rewiring, runs only on a real swap.
        /// </summary>
        public DialogViewModel ViewModel
        {
            get { return DataContext as DialogViewModel; }
            internal set
            {
                if (DataContext != value)
                    DataContext = value;
            }
        }

        public Dialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These methods hide the Window methods rather than override them, so a call made through
        /// a Window-typed reference reaches the base method and leaves IsModal untouched.
        /// </summary>
        public void Show() { IsModal = false; base.Show(); }
        public bool? ShowDialog() { IsModal = true; return base.ShowDialog(); }
        /// <summary>
        /// Restores a minimized window to Normal first, so the activated window is actually
        /// visible.
        /// </summary>
        public bool Activate()
        {
            if (WindowState == System.Windows.WindowState.Minimized) WindowState = System.Windows.WindowState.Normal;
            return base.Activate();
        }

        #region UI
        /// <summary>
        /// Starts both bars almost transparent and the list strip collapsed to zero height, then
        /// runs ReloadCommand only if the view model exists and the command can execute.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ctrList.Opacity = 0.01;
            (ctrListScroll.LayoutTransform as ScaleTransform).ScaleY = 0;
            ctrActions.Opacity = 0.01;

            if (ViewModel?.ReloadCommand?.CanExecute(null) == true)
                ViewModel?.ReloadCommand?.Execute(null);
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Reacts only when the sender is a Border bound to a GalleryItem. It marks the event
        /// handled so it stops bubbling, and assigning SelectedItem starts the
        /// PropertyChanging/PropertyChanged rewiring below.
        /// </summary>
        private void Thumbnail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border grid && grid.DataContext is DialogViewModel.GalleryItem model)
            {
                e.Handled = true;
                ViewModel.SelectedItem = model;
            }
        }

        /// <summary>
        /// Commits pending annotations before the window goes away. On a modal window any close,
        /// including the title-bar button, makes ShowDialog return true.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (imageAnotationsEditor?.Anotations != null)
            {
                
                imageAnotationsEditor.Commit();
            }

            if (IsModal) DialogResult = true;
        }

        /// <summary>
        /// Centers the progress indicator on the canvas: a canvas 800 wide with an indicator 40
        /// wide gives Left = 400 - 20 = 380. The same formula applies vertically. Zoom and pan are
        /// then reset to fit the new size.
        /// </summary>
        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ctrImageProgress.SetValue(Canvas.LeftProperty, e.NewSize.Width / 2 - ctrImageProgress.ActualWidth / 2);
            ctrImageProgress.SetValue(Canvas.TopProperty, e.NewSize.Height / 2 - ctrImageProgress.ActualHeight / 2);

            var behavior = ctrImageCanvas.GetValue(ZoomAndPanBehavior.ZoomAndPanBehaviorProperty) as ZoomAndPanBehavior;
            if (behavior != null)
                behavior.Reset();
        }

        /// <summary>
        /// The old model is fully detached before the new one is attached. Each side then calls its
        /// PropertyChanging or PropertyChanged handler with null args so that the selected item and
        /// image subscriptions follow the swap.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DialogViewModel oldViewModel)
            {
                oldViewModel.PropertyChanging -= NewViewModel_PropertyChanging;
                oldViewModel.PropertyChanged -= NewViewModel_PropertyChanged;
                oldViewModel.ZoomAndPanController = null;
                
                oldViewModel.AnotationEditor.AnotationPointEditor.GizmoTemplate = null;
                oldViewModel.AnotationEditor = null;

                // Null args make the handler treat SelectedItem as changing, which unhooks the old
                // model's current item and commits its annotations.
                NewViewModel_PropertyChanging(oldViewModel, null);
            }

            if (e.NewValue is DialogViewModel newViewModel)
            {
                newViewModel.PropertyChanging += NewViewModel_PropertyChanging;
                newViewModel.PropertyChanged += NewViewModel_PropertyChanged;
                newViewModel.ZoomAndPanController = ctrImageCanvas.GetValue(ZoomAndPanBehavior.ZoomAndPanBehaviorProperty) as ZoomAndPanBehavior;
                newViewModel.AnotationEditor = imageAnotationsEditor;
                newViewModel.AnotationEditor.AnotationPointEditor.GizmoTemplate = Resources["dragGizmo"] as DataTemplate;

                NewViewModel_PropertyChanged(newViewModel, null);
            }
        }

        /// <summary>
        /// Runs before SelectedItem is replaced. It detaches from the outgoing item and its image
        /// and commits the editor's annotations, so edits are not lost when the next item loads.
        /// </summary>
        private void NewViewModel_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e == null || e.PropertyName == nameof(DialogViewModel.SelectedItem))
            {
                // Prefers the sender, because during a DataContext swap the ViewModel property
                // already returns the new model while the outgoing one is the model being
                // detached.
                var vm = sender as DialogViewModel ?? ViewModel;
                if (vm?.SelectedItem != null)
                {
                    vm.SelectedItem.PropertyChanging -= SelectedItem_PropertyChanging;
                    vm.SelectedItem.PropertyChanged -= SelectedItem_PropertyChanged;
                    SelectedItem_PropertyChanging(vm.SelectedItem, null);

                    if (imageAnotationsEditor.Anotations != null)
                    {
                        imageAnotationsEditor.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the changing handler, this one reads ViewModel rather than the sender. Null args
        /// run all three sections: selection, tool panels, and bar layout.
        /// </summary>
        private void NewViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || e.PropertyName == nameof(DialogViewModel.SelectedItem))
            {
                if (ViewModel.SelectedItem != null)
                {
                    ViewModel.SelectedItem.PropertyChanging += SelectedItem_PropertyChanging;
                    ViewModel.SelectedItem.PropertyChanged += SelectedItem_PropertyChanged;
                    SelectedItem_PropertyChanged(ViewModel.SelectedItem, null);

                    if (ViewModel.SelectedItem != null)
                    {
                        // Keeps the newly selected thumbnail visible in the strip, for example
                        // after keyboard navigation.
                        ScrollToItem(ViewModel.SelectedItem);
                    }
                }
            }

            // All four configuration panels are hidden first and then at most one is shown. Hand,
            // and any tool without a case, leaves them all hidden.
            if (e == null || e.PropertyName == nameof(DialogViewModel.SelectedTool))
            {

                drawConfigurationPanel.Visibility = Visibility.Hidden;
                drawArrowConfigurationPanel.Visibility = Visibility.Hidden;
                drawRegionBoxConfigurationPanel.Visibility = Visibility.Hidden;
                drawRegionFreeConfigurationPanel.Visibility = Visibility.Hidden;

                switch (ViewModel.SelectedTool)
                {
                    case DialogViewModel.ViewerTools.Hand:

                        break;
                    case DialogViewModel.ViewerTools.DrawPath:
                        drawConfigurationPanel.Visibility = Visibility.Visible;
                        break;

                    case DialogViewModel.ViewerTools.DrawArrow:
                        drawArrowConfigurationPanel.Visibility = Visibility.Visible;
                        break;
                    case DialogViewModel.ViewerTools.DrawBoxRegion:
                        drawRegionBoxConfigurationPanel.Visibility = Visibility.Visible;
                        break;

                    case DialogViewModel.ViewerTools.DrawFreeRegion:
                        drawRegionFreeConfigurationPanel.Visibility = Visibility.Visible;
                        break;
                        

                }
            }

            // Extends the canvas under any bar that hides itself. With both bars auto-hiding, Row
            // is 0 and RowSpan is 1 + 1 + 1 = 3. With neither, Row is 1 and RowSpan is 1.
            if (e == null || e.PropertyName == nameof(DialogViewModel.AutoHideActionsBar) || e.PropertyName == nameof(DialogViewModel.AutoHideListBar))
            {
                ctrImageCanvas.SetValue(Grid.RowProperty, ViewModel.AutoHideActionsBar ? 0 : 1);
                ctrImageCanvas.SetValue(Grid.RowSpanProperty, 1 + (ViewModel.AutoHideActionsBar ? 1 : 0) + (ViewModel.AutoHideListBar ? 1 : 0));

                // Only a full resync snaps the bars to their state with a near-instant 0.01 s
                // animation. Later toggles change only the layout, and the mouse handlers then
                // show or hide the bars.
                if (e == null)
                {
                    if (ViewModel.AutoHideActionsBar) HideActionsBar(TimeSpan.FromSeconds(0.01));
                    else ShowActionsBar(TimeSpan.FromSeconds(0.01));

                    if (ViewModel.AutoHideListBar) HideListBar(TimeSpan.FromSeconds(0.01));
                    else ShowListBar(TimeSpan.FromSeconds(0.01));
                }
            }
        }

        /// <summary>
        /// Same detach pattern one level down: when the item's Image is about to change, the image
        /// events are unhooked and the image handler is called with null args.
        /// </summary>
        private void SelectedItem_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (sender is DialogViewModel.GalleryItem model)
            {
                if (e == null || e.PropertyName == nameof(DialogViewModel.GalleryItem.Image))
                {
                    if (model.Image != null)
                    {
                        model.Image.PropertyChanging -= Image_PropertyChanging;
                        model.Image.PropertyChanged -= Image_PropertyChanged;
                        Image_PropertyChanging(model.Image, null);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the changing handler. It hooks the new Image and calls Image_PropertyChanged
        /// with null args so an image that has already loaded is sized at once.
        /// </summary>
        private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DialogViewModel.GalleryItem model)
            {
                if (e == null || e.PropertyName == nameof(DialogViewModel.GalleryItem.Image))
                {
                    if (model.Image != null)
                    {
                        model.Image.PropertyChanging += Image_PropertyChanging;
                        model.Image.PropertyChanged += Image_PropertyChanged;
                        Image_PropertyChanged(model.Image, null);
                    }
                }
            }
        }
        private void Image_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (sender is DialogViewModel.ImageItem image)
            {
            }
        }

        /// <summary>
        /// Acts only once IsLoaded is true and the bitmap exists. A 1920x1080 bitmap sets the
        /// image, its container and the annotation editor to Width 1920 and Height 1080, and the
        /// annotation layers get the same size when Anotations is set. Zoom is then reset to fit.
        /// </summary>
        private void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DialogViewModel.ImageItem image)
            {
                if (e == null || e.PropertyName == nameof(DialogViewModel.ImageItem.IsLoaded) || e.PropertyName == nameof(DialogViewModel.ImageItem.Image))
                {
                    if (image.IsLoaded && image.Image != null)
                    {
                        ctrImage.Width = image.Image.PixelWidth;
                        ctrImage.Height = image.Image.PixelHeight;

                        imageContainer.Width = image.Image.PixelWidth;
                        imageContainer.Height = image.Image.PixelHeight;

                        if (imageAnotationsEditor.Anotations != null)
                        {
                            imageAnotationsEditor.Anotations.Width = image.Image.PixelWidth;
                            imageAnotationsEditor.Anotations.Height = image.Image.PixelHeight;
                            imageAnotationsEditor.CurrentAnotations.Width = image.Image.PixelWidth;
                            imageAnotationsEditor.CurrentAnotations.Height = image.Image.PixelHeight;
                        }

                        imageAnotationsEditor.Width = image.Image.PixelWidth;
                        imageAnotationsEditor.Height = image.Image.PixelHeight;

                        AutoAjustImage();
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the thumbnail strip horizontally only. Nothing happens if the item is not in
        /// Items or its container has not been generated.
        /// </summary>
        private void ScrollToItem(DialogViewModel.GalleryItem targetItem)
        {
            var index = ViewModel.Items.IndexOf(targetItem as DialogViewModel.GalleryItem);

            if (index != -1)
            {

                //on récupère l'élément de la liste
                var targetTag = ctrListItems.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;

                //on récupère la position de cet élément par rapport au mosaic
                if (targetTag != null)
                {
                    // Position of the thumbnail's top-left corner relative to the scroll viewer.
                    var transform = targetTag.TransformToAncestor(ctrListScroll);

                    //position oin pixel de la tag
                    var pos = transform.Transform(new Point(0, 0));

                    //la taille de la tag
                    var tagSz = new Size(targetTag.ActualWidth, targetTag.ActualHeight);

                    //la taille du scroller
                    var scrSz = new Size(ctrListScroll.ViewportWidth, ctrListScroll.ViewportHeight);

                    // 2 rectangles
                    var tagRect = new Rect(pos, tagSz);
                    tagRect.Intersect(new Rect(new Point(0, 0), scrSz));

                    //destination
                    if (pos.X + tagSz.Width > ctrListScroll.HorizontalOffset + scrSz.Width)
                    {
                        var dstX = pos.X + tagSz.Width - scrSz.Width;
                        ctrListScroll.ScrollToHorizontalOffset(dstX);
                    }
                    else if (pos.X + tagSz.Width < ctrListScroll.HorizontalOffset)
                    {
                        var dstX = pos.X;
                        ctrListScroll.ScrollToHorizontalOffset(dstX);
                    }
                }
            }
        }

        /// <summary>
        /// Resets zoom and pan after a new image is sized. It does nothing if no ZoomAndPanBehavior
        /// is attached to the canvas.
        /// </summary>
        private void AutoAjustImage()
        {
            var behavior = ctrImageCanvas.GetValue(ZoomAndPanBehavior.ZoomAndPanBehaviorProperty) as ZoomAndPanBehavior;
            if (behavior != null)
                behavior.Reset();
        }

        /// <summary>
        /// Fades the container's Opacity and optionally animates a ScaleTransform's ScaleY over the
        /// same duration. A storyboard still running from an earlier call is stopped first, so a
        /// quick show followed by a hide does not fight. From is null, so each animation starts
        /// from the current value.
        /// </summary>
        private void Animate(FrameworkElement container, ScaleTransform toResize,
            double? containerTo, double? resizeTo,
            TimeSpan duration,
            Action onFinish)
        {
            var sb = container.GetValue(UserControlBase.Tag2Property) as Storyboard;
            if (sb != null) sb.Stop();

            var animContainer = new DoubleAnimation()
            {
                From = null,
                To = containerTo,
                Duration = duration,
                FillBehavior = FillBehavior.Stop,
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut }
            };
            var sbContainer = new Storyboard();
            sbContainer.Children.Add(animContainer);
            Storyboard.SetTarget(animContainer, container);
            Storyboard.SetTargetProperty(animContainer, new PropertyPath(FrameworkElement.OpacityProperty));


            if (toResize != null)
            {
                var animResize = new DoubleAnimation()
                {
                    From = null,
                    To = resizeTo,
                    Duration = duration,
                    FillBehavior = FillBehavior.Stop,
                    EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseOut }
                };
                // ScaleY is animated outside the storyboard. BeginAnimation replaces any running
                // ScaleY animation, and only the opacity storyboard's completion triggers
                // onFinish.
                toResize.BeginAnimation(ScaleTransform.ScaleYProperty, animResize);
            }

            // Both animations use FillBehavior.Stop, which drops the animated value when they end.
            // The final values are therefore written here as local values before the callback
            // runs.
            sbContainer.Completed += (s2, e2) =>
            {
                container.SetValue(UserControlBase.Tag2Property, null);
                if (containerTo != null) container.Opacity = (double)containerTo;
                if (toResize != null && resizeTo != null) toResize.ScaleY = (double)resizeTo;

                onFinish?.Invoke();
            };

            sbContainer.Begin(container);
            // The storyboard is stored on the container so the next Animate call on it can stop
            // this one.
            container.SetValue(UserControlBase.Tag2Property, sbContainer);
        }

        private void ctrList_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the list more slowly than the actions bar: 0.6 s against 0.4 s.
            if (ViewModel.AutoHideListBar) ShowListBar(TimeSpan.FromSeconds(0.6));
        }
        private void ctrList_MouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel.AutoHideListBar)
            {
                // Re-triggers showing while the pointer moves over the list, unless an opening is
                // in progress or already finished.
                if (!flagOpeningList && !flagListOpened) ctrList_MouseEnter(sender, e);
            }
        }
        private void ctrList_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel.AutoHideListBar) HideListBar(TimeSpan.FromSeconds(0.6));
        }

        /// <summary>
        /// The opening and closing flags block repeat requests of the same kind. Each show clears
        /// the closing flag and each hide clears the opening flag, so a request in the opposite
        /// direction is always accepted. flagListOpened becomes true only when a show has
        /// completed.
        /// </summary>
        private bool flagOpeningList = false;
        private bool flagClosingList = false;
        private bool flagListOpened = false;
        private void ShowListBar(TimeSpan duration)
        {
            if (flagOpeningList) return;
            flagOpeningList = true;
            flagClosingList = false;

            var transform = ctrListScroll.LayoutTransform as ScaleTransform;
            // Target opacity 1 and full height, then focus moves to the list.
            Animate(ctrList, transform, 1, 1,
                duration,
                () =>
                {
                    flagOpeningList = false;
                    flagListOpened = true;

                    ctrList.Focus();
                });
        }

        private void HideListBar(TimeSpan duration)
        {
            if (flagClosingList) return;
            flagClosingList = true;
            flagOpeningList = false;

            var transform = ctrListScroll.LayoutTransform as ScaleTransform;
            // Hidden means opacity 0.01 with the strip kept at a quarter of its height (ScaleY
            // 0.25). Focus returns to the canvas.
            Animate(ctrList, transform, 0.01, 0.25,
                duration,
                () =>
                {
                    flagClosingList = false;
                    flagListOpened = false;
                    ctrImageCanvas.Focus();
                });
        }

        private void ctrActions_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ViewModel.AutoHideActionsBar) ShowActionsBar(TimeSpan.FromSeconds(0.4));
        }
        private void ctrActions_MouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel.AutoHideActionsBar)
            {
                if (!flagOpeningActions && !flagActionsOpened) ctrActions_MouseEnter(sender, e);
            }
        }
        private void ctrActions_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ViewModel.AutoHideActionsBar) HideActionsBar(TimeSpan.FromSeconds(0.4));
        }

        private bool flagOpeningActions = false;
        private bool flagClosingActions = false;
        private bool flagActionsOpened = false;

        private void ShowActionsBar(TimeSpan duration)
        {
            if (flagOpeningActions) return;
            flagOpeningActions = true;
            flagClosingActions = false;

            // The actions bar only fades, since no transform is passed, and it goes fully
            // transparent when hidden.
            Animate(ctrActions, null, 1, null,
                duration,
                () =>
                {
                    flagOpeningActions = false;
                    flagActionsOpened = true;

                    ctrActions.Focus();
                });
        }

        private void HideActionsBar(TimeSpan duration)
        {
            if (flagClosingActions) return;
            flagClosingActions = true;
            flagOpeningActions = false;

            Animate(ctrActions, null, 0, null,
                duration,
                () =>
                {
                    flagClosingActions = false;
                    flagActionsOpened = false;
                    ctrImageCanvas.Focus();
                });
        }

        #endregion

        /// <summary>
        /// When an item is selected and the annotation editor is visible, the editor sees the key
        /// first. A key it handles is not also used for navigation.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (ViewModel.SelectedItem != null && imageAnotationsEditor.Visibility == Visibility.Visible)
            {
                imageAnotationsEditor.UserControl_KeyUp(sender, e);
                if (e.Handled) return;
            }

            //précédent : flèche de gauche
            if (e.Key == Key.Left && ViewModel.SelectedItem != null)
            {
                var pos = ViewModel.Items.IndexOf(ViewModel.SelectedItem);
                if (pos > 0)
                {
                    e.Handled = true;
                    pos--;
                    ViewModel.SelectedItem = ViewModel.Items[pos];
                }
            }

            //suivant : flèche de droite
            if (e.Key == Key.Right && ViewModel.SelectedItem != null)
            {
                var pos = ViewModel.Items.IndexOf(ViewModel.SelectedItem);
                // Example: with 5 items and index 4 selected, 4 < 4 is false, so Right does
                // nothing at the end. Left likewise stops at index 0.
                if (pos < (ViewModel.Items.Count - 1))
                {
                    e.Handled = true;
                    pos++;
                    ViewModel.SelectedItem = ViewModel.Items[pos];
                }
            }

            //premier : home
            if (e.Key == Key.Home && ViewModel.Items?.Count > 0)
            {
                e.Handled = true;
                ViewModel.SelectedItem = ViewModel.Items[0];
            }

            //dernier : end
            if (e.Key == Key.End && ViewModel.Items?.Count > 0)
            {
                e.Handled = true;
                ViewModel.SelectedItem = ViewModel.Items[ViewModel.Items.Count - 1];
            }   

            //planquer les outils  
            if (e.Key == Key.Escape && ViewModel.SelectedTool != DialogViewModel.ViewerTools.Hand && ViewModel.AnotationEditor.CurrentEditor != null)
            {
                e.Handled = true;
                ViewModel.SelectedTool = DialogViewModel.ViewerTools.Hand;
            }

            //zoom              
            if ((e.Key == Key.OemPlus || e.Key == Key.Add) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (ViewModel.ChangeZoomCommand.CanExecute("+")) ViewModel.ChangeZoomCommand.Execute("+");
            }

            //zoom              
            if ((e.Key == Key.OemMinus || e.Key == Key.Subtract) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (ViewModel.ChangeZoomCommand.CanExecute("-")) ViewModel.ChangeZoomCommand.Execute("-");
            }

            //zoom              
            if ((e.Key == Key.NumPad0 || e.Key == Key.D0) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ViewModel.ZoomAndPanController.Reset();
            }
        }

        #region menus contextuels des boutons

        /// <summary>
        /// Opens a button's context menu on a normal click instead of a right click.
        /// </summary>
        private void OpenContextMenu(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && button.ContextMenu != null)
                button.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Hands the menu the window's current view model each time it opens, so the menu's
        /// bindings follow a replaced DataContext.
        /// </summary>
        private void ViewMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu != null)
                menu.DataContext = ViewModel;
        }

        private void ViewMenu_Closed(object sender, RoutedEventArgs e)
        {
            var menu = sender as ContextMenu;
            if (menu != null)
            {
                // Closing any menu wired to this handler returns to the Hand tool, which hides
                // every tool configuration panel through the SelectedTool handler.
                ViewModel.SelectedTool = DialogViewModel.ViewerTools.Hand;
            }
        }
        #endregion

        #region Annotation


        /// <summary>
        /// Static strings with public getters; only this class can assign them.
        /// </summary>
        public static string SMALL_THUMBNAIL_TYPE { get; private set; } = "128x128";
        public static string LARGUE_THUMBNAIL_TYPE { get; private set; } = "256x256";
        public static string ANOTATIONS_TYPE { get; private set; } = "Anotations";

        #endregion

        /// <summary>
        /// Copies the editor's working annotations into the selected item. The handler relies on
        /// being attached to an ImageAnotationsEditor and on the item's Anotations being non-null.
        /// </summary>
        private void imageAnotationsEditor_OnCurrentAnotationsChanged(object sender, EventArgs e)
        {
            var selectedItem = ViewModel.SelectedItem;
            if (selectedItem != null)
            {
                selectedItem.Anotations.CurrentAnotations = (sender as ImageAnotationsEditor).CurrentAnotations;
            }
        }
    }


}
