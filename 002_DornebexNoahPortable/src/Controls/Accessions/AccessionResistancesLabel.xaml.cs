/*
 * Lists an accession's resistances, with each entry shown through a template chosen by its
 * resistance value. The constructor builds the selector from the control's own resources, once per
 * thread, and does a first bind. Every later change to Resistances rebinds the list through
 * Redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    /// <summary>
    /// Lógica de interacción para AccessionResistancesLabel.xaml
    /// </summary>
    public partial class AccessionResistancesLabel : UserControl
    {
        #region DependencyProperties

        public static readonly DependencyProperty ResistancesProperty =
                  DependencyProperty.Register(nameof(Resistances),
                  typeof(IList<AccessionResistance>), typeof(AccessionResistancesLabel), new UIPropertyMetadata(null, ResistancesChangedCallBack
                  ));
        #endregion

        #region Properties
        public IList<AccessionResistance> Resistances
        {
            get { return GetValue(ResistancesProperty) as IList<AccessionResistance>; }
            set { SetValue(ResistancesProperty, value); }
        }
        #endregion

        #region Vars
        /// <summary>
        /// ThreadStatic gives each thread its own selector, shared by all instances on that thread
        /// and built from the resources of the first instance created there.
        /// </summary>
        [ThreadStatic]
        private static DataTemplateSelector selector;
        #endregion

        #region Contructor
        public AccessionResistancesLabel()
        {
            this.InitializeComponent();

            // In the designer no selector is set and nothing is bound.
            if (Global.IsInDesignMode)
                return;

            if (selector is null)
            {
                selector = new ItemTemplateSelector
                {
                    HR = Resources["HR"] as DataTemplate,
                    IR = Resources["IR"] as DataTemplate,
                    S = Resources["S"] as DataTemplate,
                    None = Resources["None"] as DataTemplate,
                };
            }

            ctrList.ItemTemplateSelector = selector;

            Redraw();
        }
        #endregion

        #region Redraw
        private void Redraw()
        {
            // Clearing the source first makes the list regenerate its items even when the same
            // list instance is assigned again.
            ctrList.ItemsSource = null;
            ctrList.ItemsSource = Resistances;
        }
        #endregion

        #region ResistancesChangedCallBack
        /// <summary>
        /// Unlike the pedigree label, this redraws whether or not the control is loaded, running
        /// synchronously on its dispatcher.
        /// </summary>
        private static void ResistancesChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            //Safe variable, as we are subscribe we need to be sure that it will work
            AccessionResistancesLabel ctr = (AccessionResistancesLabel)property;

            //This is the method we want to perform when Resistances change
            ctr.Dispatcher.Invoke(new System.Action(() => { ctr.Redraw(); }));
        }
        #endregion

        #region item selector
        public class ItemTemplateSelector : DataTemplateSelector
        {
            public DataTemplate HR { get; set; }
            public DataTemplate IR { get; set; }
            public DataTemplate S { get; set; }
            public DataTemplate None { get; set; }

            /// <summary>
            /// Each item is taken as an AccessionResistance. HR, IR and S get their own templates,
            /// and any other value gets None.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                AccessionResistance accessionResistance = item as AccessionResistance;

                switch (accessionResistance.Value)
                {
                    case AccessionResistanceType.HR:
                        return HR;
                    case AccessionResistanceType.IR:
                        return IR;
                    case AccessionResistanceType.S:
                        return S;
                    default:
                        return None;
                }
            }
        }
    }
    #endregion
}
