/*
 * Shows a list of accession abiotic stresses bound through the Tolerances dependency property,
 * rebinding the inner list on construction outside design mode and on every change to that
 * property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    /// <summary>
    /// Lógica de interacción para AccessionAbioticStressesLabel.xaml
    /// </summary>
    public partial class AccessionAbioticStressesLabel : UserControl
    {
        /// <summary>
        /// Defaults to null, so ctrList shows no items until a list is assigned.
        /// </summary>
        public static readonly DependencyProperty TolerancesProperty =
            DependencyProperty.Register(
                    "Tolerances",
                    typeof(IList<AccessionAbioticStress>),
                    typeof(AccessionAbioticStressesLabel),
                    new UIPropertyMetadata(null, TolerancesChangedCallBack));

        public IList<AccessionAbioticStress> Tolerances
        {
            get { return GetValue(TolerancesProperty) as IList<AccessionAbioticStress>; }
            set { SetValue(TolerancesProperty, value); }
        }

        public AccessionAbioticStressesLabel()
        {
            InitializeComponent();
            if (Global.IsInDesignMode)
                return;
            Redraw();
        }

        private void Redraw()
        {
            // Clearing the source first makes the next assignment a real change, so the list
            // rebinds even when the same list instance is set again.
            ctrList.ItemsSource = null;
            ctrList.ItemsSource = Tolerances;
        }

        private static void TolerancesChangedCallBack(DependencyObject property,
            DependencyPropertyChangedEventArgs args)
        {
            var ctr = (AccessionAbioticStressesLabel)property;
            // Invoke runs Redraw on the control's dispatcher thread and waits for it to finish.
            ctr.Dispatcher.Invoke(() =>
            {
                ctr.Redraw();
            });
        }
    }
}
