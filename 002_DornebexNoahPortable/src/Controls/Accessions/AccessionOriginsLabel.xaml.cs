/*
 * A WPF user control that shows an accession's origins as a row of branch icons, origin codes and
 * separators. Redraw takes its items from one of three sources, in priority order: PreLoadedData
 * as given, an explicit Origins list, or origins fetched from CacheObject by IdAccession. Property
 * changes redraw only after the control has loaded, and the Loaded handler does the first draw.
 * EnumerateItems flattens origins into a mixed sequence of branch markers, origins and " "
 * strings, and the nested selector picks a DataTemplate for each item. GetStringLabel renders the
 * same sequence as text, and clicking a label whose Tag holds a Guid raises LoadAccession when
 * AllowNavigate is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
	public partial class AccessionOriginsLabel : System.Windows.Controls.UserControl
    {
		/// <summary>
		/// Raised with the Guid taken from a clicked label's Tag; the control itself does nothing
		/// else with it.
		/// </summary>
		public event dPedigreeLoadAccession LoadAccession;
		public delegate void dPedigreeLoadAccession(Guid idAccession);

		#region DependencyProperties
		/// <summary>
		/// Defaults to null. When neither PreLoadedData nor Origins is set, a non-empty value makes
		/// Redraw fetch the origins from CacheObject.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IdAccessionProperty =
			System.Windows.DependencyProperty.Register("IdAccession", typeof(Guid?), typeof(AccessionOriginsLabel),
			new System.Windows.UIPropertyMetadata(null, new System.Windows.PropertyChangedCallback(IdAccessionChangedCallBack)));

		public Guid? IdAccession
		{
			// Cast with as, so an unset value reads as null rather than throwing.
			get { return this.GetValue(IdAccessionProperty) as Guid?; }
			set { this.SetValue(IdAccessionProperty, value); }
		}
		/// <summary>
		/// Used when PreLoadedData is null; IdAccession is then still read, but only to load the
		/// accession that may reorder these origins.
		/// </summary>
		public static readonly System.Windows.DependencyProperty OriginsProperty =
						System.Windows.DependencyProperty.Register("Origins", typeof(List<AccessionOrigin>), typeof(AccessionOriginsLabel), new System.Windows.UIPropertyMetadata(null, new System.Windows.PropertyChangedCallback(OriginsChangedCallBack)));

		public List<AccessionOrigin> Origins
		{
			get { return this.GetValue(OriginsProperty) as List<AccessionOrigin>; }
			set { this.SetValue(OriginsProperty, value); }
		}
		/// <summary>
		/// Takes priority over Origins and IdAccession, and its items are bound as given, without
		/// going through EnumerateItems.
		/// </summary>
		public static readonly System.Windows.DependencyProperty PreLoadedDataProperty =
						System.Windows.DependencyProperty.Register("PreLoadedData", typeof(List<object>), typeof(AccessionOriginsLabel), new System.Windows.UIPropertyMetadata(null, new System.Windows.PropertyChangedCallback(PreLoadedDataChangedCallBack)));

		public List<object> PreLoadedData
		{
			get { return (List<object>)this.GetValue(PreLoadedDataProperty); }
			set { this.SetValue(PreLoadedDataProperty, value); }
		}
		/// <summary>
		/// Chooses between the PanelTemplateWrap and PanelTemplateNoWrap resources each time Redraw
		/// runs.
		/// </summary>
		public static readonly System.Windows.DependencyProperty WrapItemsProperty =
			System.Windows.DependencyProperty.Register("WrapItems", typeof(bool), typeof(AccessionOriginsLabel),
			new System.Windows.UIPropertyMetadata(false, new System.Windows.PropertyChangedCallback(WrapItemsChangedCallBack)));

		public bool WrapItems
		{
			get { return (this.GetValue(WrapItemsProperty) as bool?).GetValueOrDefault(); }
			set { this.SetValue(WrapItemsProperty, value); }
		}
		/// <summary>
		/// Read at event time by the mouse handlers, so changing it needs no redraw.
		/// </summary>
		public static readonly System.Windows.DependencyProperty AllowNavigateProperty =
			System.Windows.DependencyProperty.Register("AllowNavigate", typeof(bool), typeof(AccessionOriginsLabel),
			new System.Windows.UIPropertyMetadata(false, new System.Windows.PropertyChangedCallback(AllowNavigateChangedCallBack)));

		public bool AllowNavigate
		{
			get { return (this.GetValue(AllowNavigateProperty) as bool?).GetValueOrDefault(); }
			set { this.SetValue(AllowNavigateProperty, value); }
		}
		#endregion

		public AccessionOriginsLabel()
        {
			InitializeComponent();
            // In the designer the constructor returns before the template selector is assigned.
            if (Global.IsInDesignMode)
            {
                return;
            }

			// Templates are looked up by key in the control's own Resources; a missing key leaves
			// that template null because of the as cast.
			List.ItemTemplateSelector = new AccessionOriginsLabelItemTemplate
			{
				IconFemaleTemplate = Resources["IconFemaleTemplate"] as System.Windows.DataTemplate,
				IconMaleTemplate = Resources["IconMaleTemplate"] as System.Windows.DataTemplate,
				AccessionTemplate = Resources["AccessionTemplate"] as System.Windows.DataTemplate,
				AccessionWithCountTemplate = Resources["AccessionWithCountTemplate"] as System.Windows.DataTemplate,
				NullTemplate = Resources["NullTemplate"] as System.Windows.DataTemplate,
				StringTemplate = Resources["StringTemplate"] as System.Windows.DataTemplate
			};
        }

        private static void PreLoadedDataChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
			AccessionOriginsLabel ctr = (AccessionOriginsLabel)d;
			// Changes made before Loaded are not drawn here; UserControl_Loaded draws once with
			// whatever values are set by then.
			if (ctr.IsLoaded)
			{
				// Invoke runs Redraw synchronously on the control's dispatcher thread.
				ctr.Dispatcher.Invoke(
				new Action(
				() =>
				{
					ctr.Redraw();
				}
				));
			}
		}

		private static void WrapItemsChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			AccessionOriginsLabel ctr = (AccessionOriginsLabel)d;
			if (ctr.IsLoaded)
			{
				ctr.Dispatcher.Invoke(
				new Action(
				() =>
				{
					ctr.Redraw();
				}
				));
			}
		}

		private static void AllowNavigateChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OriginsChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			AccessionOriginsLabel ctr = (AccessionOriginsLabel)d;
			if (ctr.IsLoaded)
			{
				ctr.Dispatcher.Invoke(
				new Action(
				() =>
				{
					ctr.Redraw();
				}
				));
			}
		}

		private static void IdAccessionChangedCallBack(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs args)
		{
			AccessionOriginsLabel ctr = (AccessionOriginsLabel)d;
			if (ctr.IsLoaded)
			{
				ctr.Dispatcher.Invoke(
				new Action(
				() =>
				{
					ctr.Redraw();
				}
				));
			}
		}

		private void Redraw()
		{
			// Cleared first so that, when none of the three sources below applies, the list ends
			// up empty instead of keeping the old items.
			this.List.ItemsSource = null;
            this.List.ItemsPanel = this.Resources[WrapItems ? "PanelTemplateWrap" : "PanelTemplateNoWrap"] as System.Windows.Controls.ItemsPanelTemplate;
			if (this.PreLoadedData != null)
			{
                this.List.ItemsSource = this.PreLoadedData;
				return;
			}
			else if (this.Origins != null)
			{
                // With no IdAccession this asks the cache for Guid.Empty; ordering is only applied
                // if the returned accession has PedigreeInfo.
                this.List.ItemsSource = EnumerateItems(this.Origins, CacheObject.LoadAccession(this.IdAccession ?? Guid.Empty));
				return;
			}
			else if (this.IdAccession != null && this.IdAccession != Guid.Empty)
			{
                bool exists;
                AccessionOrigin[] accOrigins = CacheObject.ListAccessionOrigins((Guid)IdAccession, out exists, false);

				this.List.ItemsSource = EnumerateItems(accOrigins, CacheObject.LoadAccession(this.IdAccession ?? Guid.Empty));
			}
		}

		#region Static Methods

		/// <summary>
		/// Example, assuming no reordering: origins A (Female, count 1), B (Female, count 2) and C
		/// (Male, count 1) yield Female, A, B, " ", Male, C, which produces "♀▶A B(2) ♂▶C".
		/// </summary>
		internal static string GetStringLabel(Guid idAccession, AccessionOrigin[] origins)
        {
            StringBuilder sb = new StringBuilder();
            bool hasLabel = false;
            if (origins?.Length > 0)
            {
                // When the first origin has IsOnlyOneOrigin, only its code is written, prefixed
                // with ▶, and every other origin is ignored.
                if (origins[0].IsOnlyOneOrigin)
				{
                    sb.Append(string.Format("▶{0}", origins[0].Code));
                }
                else
                {
                    foreach (object item in EnumerateItems(origins.ToList(), CacheObject.LoadAccession(idAccession)))
                    {
                        if (item is AccessionOriginBranch)
                        {
                            AccessionOriginBranch branch = (AccessionOriginBranch)item;
                            switch (branch)
                            {
                                case AccessionOriginBranch.Female:
                                    sb.Append("♀▶");
                                    // Reset so the first code after a branch marker gets no
                                    // leading space.
                                    hasLabel = false;
                                    break;
                                case AccessionOriginBranch.Male:
                                    sb.Append("♂▶");
                                    hasLabel = false;
                                    break;
                            }
                        }
                        else
                        {
                            AccessionOrigin ao = item as AccessionOrigin;
                            if (ao != null)
                            {
                                // A space separates consecutive codes within the same branch.
                                if (hasLabel)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(ao.Code);
                                if (ao.Count > 1)
                                {
                                    sb.Append(string.Format("({0})", ao.Count));
                                }
                                hasLabel = true;
                            }
                            else
                            {
                                // The only strings EnumerateItems yields are the " " separators
                                // between branches.
                                string str = item as string;
                                if (str != null)
                                {
                                    sb.Append(str);
                                }
                            }
                        }
                    }
                }
            }
            hasLabel = sb.Length > 0;
            return sb.ToString();
        }

		private static IEnumerable<object> EnumerateItems(IEnumerable<AccessionOrigin> origins, Accession accession)
		{
			if (origins != null)
			{
			    // Counts markers and origins already yielded, so a separator is only emitted
			    // before a branch change that is not the first item.
			    int yieldCount = 0;
				// Starts as null so the first origin's Branch is compared against no branch at
				// all.
				AccessionOriginBranch? currentBranch = null;
                if (accession?.PedigreeInfo != null)
                {
                    // Without PedigreeInfo the input order is kept, so a branch appearing in two
                    // separate runs gets two markers.
                    origins = accession.PedigreeInfo.GetOrderedOrigins(origins, accession);
                }
				foreach (AccessionOrigin origin in origins)
				{
					// Example: branches Female, Female, Male yield Female, o1, o2, " ", Male, o3.
					if (origin.Branch != currentBranch)
					{
						if (yieldCount > 0)
						{
							yield return " ";
						}
						currentBranch = origin.Branch;
						yield return origin.Branch;
						yieldCount++;
					}
					yield return origin;
					yieldCount++;
				}
            }
		}

        #endregion

		#region ClassPrivatePasUtils

		/// <summary>
		/// Maps each item from EnumerateItems to a template, following the same branch, origin and
		/// string cases that GetStringLabel uses.
		/// </summary>
		public class AccessionOriginsLabelItemTemplate : System.Windows.Controls.DataTemplateSelector
		{
			public System.Windows.DataTemplate IconFemaleTemplate { get; set; }
			public System.Windows.DataTemplate IconMaleTemplate { get; set; }
			public System.Windows.DataTemplate AccessionTemplate { get; set; }
			public System.Windows.DataTemplate AccessionWithCountTemplate { get; set; }
			public System.Windows.DataTemplate NullTemplate { get; set; }
			public System.Windows.DataTemplate StringTemplate { get; set; }

			public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
			{
				if (item is AccessionOriginBranch)
				{
					AccessionOriginBranch branch = (AccessionOriginBranch)item;
					switch (branch)
					{
						case AccessionOriginBranch.Female:
							return IconFemaleTemplate;
						case AccessionOriginBranch.Male:
							return IconMaleTemplate;
					}
					// Branch values other than Female and Male get no template.
					return null;
				}

				AccessionOrigin ao = item as AccessionOrigin;
				if (ao != null)
				{
					// Checked before Count, so a sole origin uses NullTemplate whatever its count
					// is.
					if (ao.IsOnlyOneOrigin)
					{
						return NullTemplate;
					}
					else if (ao.Count > 1)
					{
						return AccessionWithCountTemplate;
					}
					else
					{
						return AccessionTemplate;
					}
				}
				else if (item is string)
				{
					return StringTemplate;
				}
				// Items of any other type, including PreLoadedData entries, fall back to the base
				// selector.
				return base.SelectTemplate(item, container);
			}
		}

		#endregion

		#region EventHandlers

		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// First draw; property callbacks only redraw after this point.
			Redraw();
		}

		private void Label_MouseEnter(object sender, MouseEventArgs e)
		{
			System.Windows.Controls.TextBlock tb = sender as System.Windows.Controls.TextBlock;
			// The underline is only shown for labels that carry a Tag and when navigation is
			// allowed.
			if (tb.Tag != null && this.AllowNavigate)
			{
				tb.TextDecorations = System.Windows.TextDecorations.Underline;
			}
		}

		private void Label_MouseLeave(object sender, MouseEventArgs e)
		{
			System.Windows.Controls.TextBlock tb = sender as System.Windows.Controls.TextBlock;
			// Cleared unconditionally, which is harmless when no underline was set.
			tb.TextDecorations = null;
		}

		private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.AllowNavigate)
			{
				System.Windows.Controls.TextBlock tb = sender as System.Windows.Controls.TextBlock;
				if (tb == null)
				{
					return;
				}
				// A Tag that is missing or not a Guid becomes Guid.Empty, which stops the event
				// below from being raised.
				Guid idAccession = ((tb.Tag as Guid?) ?? Guid.Empty);
				if (idAccession == Guid.Empty)
				{
					return;
				}
                RaiseLoadAccession(idAccession);
            }
		}

		protected virtual void RaiseLoadAccession(Guid idAccession)
		{
			// The null-conditional call means nothing happens when there are no subscribers.
			LoadAccession?.Invoke(idAccession);
		}


#endregion

	}
}
