using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Picks clients from a list by ticking them. MyDialogResult is true after Ok; Cancel or the
    /// close box leave it false or null.
    /// </summary>
    public partial class SelectClientsDialog : NoahWindow
    {
        public bool? MyDialogResult { get; private set; }

        public SelectClientsDialog(ViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            MyDialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MyDialogResult = false;
            Close();
        }

        public class ViewModel : BaseModel
        {
            private List<Item> items = new List<Item>();

            public List<Item> Items
            {
                get => items;
                private set
                {
                    items = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// The clients to pick from (none when not loaded), those of selectedIds ticked.
            /// </summary>
            public void ReloadClients(IEnumerable<Client> clients, IEnumerable<Guid> selectedIds)
            {
                var selected = new HashSet<Guid>(selectedIds);
                Items = (clients ?? Enumerable.Empty<Client>()).Select(x => new Item { Client = x, IsSelected = selected.Contains(x.Id) }).ToList();
            }

            public class Item
            {
                public Client Client { get; set; }
                public bool IsSelected { get; set; }
            }
        }
    }
}
