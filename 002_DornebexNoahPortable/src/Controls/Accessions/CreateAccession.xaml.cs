/*
 * Window whose view model is held in the DataContext of the myContent element; once loaded, it
 * hands that view model a reference back to the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
	public partial class CreateAccession : NoahWindow
	{
		public CreateAccessionViewModel ViewModel
		{
			get
			{
				// Yields null when the DataContext holds anything else.
				return myContent.DataContext as CreateAccessionViewModel;
			}
			set
			{
				myContent.DataContext = value;
			}
		}

		public CreateAccession()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception exception)
			{
				Global.Log("Accessions.CreateAccession", "Exception", exception.ToString());
				throw exception;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// ViewModel must be assigned before the window loads.
			ViewModel.Window = this;
		}
	}
}
