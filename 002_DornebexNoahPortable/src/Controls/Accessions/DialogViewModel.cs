using System;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    /// <summary>
    /// The accessions window: an accession loaded by its code (or by its id, when a parent or an
    /// origin is clicked in its pedigree) and shown with its info; its files, and a new accession.
    /// The service's calls run on the pool's threads; what the window shows changes on the UI
    /// thread.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        private string accessionToLoad;
        private Accession accession;
        private AccessionInfo info;
        private bool isBusy;
        private string status;

        public DialogViewModel()
        {
            LoadAccessionCommand = new SimpleCommand(o => !IsBusy && !string.IsNullOrWhiteSpace(AccessionToLoad), o =>
            {
                var code = AccessionToLoad.Trim();
                Load(() => CacheObject.LoadAccessionByCode(code), $"The accession {code} does not exist");
            });
            LoadAccessionCommand.AddPropertyDependency(nameof(IsBusy), this);
            LoadAccessionCommand.AddPropertyDependency(nameof(AccessionToLoad), this);

            OpenFilesCommand = new SimpleCommand(o => Accession != null, o =>
            {
                var dialog = new FileBrowser.Dialog(
                    FileBrowser.ObjectType.Accession,
                    Accession.Id,
                    $"Files of accession: {Accession.Code}",
                    Accession.Code);
                dialog.Show();
            });
            OpenFilesCommand.AddPropertyDependency(nameof(Accession), this);

            // Once the service has created it, the new accession is loaded by its code.
            CreateAccessionCommand = new SimpleCommand(o => !IsBusy, o =>
            {
                var viewModel = new CreateAccessionViewModel();
                viewModel.OnAccessionCreated = x =>
                {
                    AccessionToLoad = x.Code;
                    LoadAccessionCommand.Execute(null);
                };
                new CreateAccession { ViewModel = viewModel, Owner = Window }.ShowDialog();
            });
            CreateAccessionCommand.AddPropertyDependency(nameof(IsBusy), this);
        }

        public Window Window { get; set; }

        public SimpleCommand LoadAccessionCommand { get; }
        public SimpleCommand OpenFilesCommand { get; }
        public SimpleCommand CreateAccessionCommand { get; }

        /// <summary>
        /// The code box.
        /// </summary>
        public string AccessionToLoad
        {
            get { return accessionToLoad; }
            set
            {
                if (accessionToLoad != value)
                {
                    accessionToLoad = value;
                    RemoveError(nameof(AccessionToLoad));
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The accession shown; null when none is.
        /// </summary>
        public Accession Accession
        {
            get { return accession; }
            private set
            {
                accession = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Its resistances, tolerances and location.
        /// </summary>
        public AccessionInfo Info
        {
            get { return info; }
            private set
            {
                info = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                isBusy = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Why the last load showed nothing.
        /// </summary>
        public string Status
        {
            get { return status; }
            private set
            {
                status = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A parent or an origin clicked in the pedigree: the window shows that accession.
        /// </summary>
        public void LoadAccession(Guid idAccession)
        {
            Load(() => CacheObject.LoadAccession(idAccession), "The accession could not be loaded");
        }

        /// <summary>
        /// The accession found takes the code box; none found is an error of the code box, and
        /// the window then shows no accession.
        /// </summary>
        private void Load(Func<Accession> find, string notFound)
        {
            IsBusy = true;
            Global.ThreadPool.Enqueue(() =>
            {
                var found = find();
                var foundInfo = found == null ? null : CacheObject.LoadAccessionInfo(found.Id);
                Global.Action(() =>
                {
                    RemoveError(nameof(AccessionToLoad));
                    Status = found == null ? notFound : null;
                    if (found == null)
                        AddError(nameof(AccessionToLoad), Status);
                    else
                        AccessionToLoad = found.Code;
                    Accession = found;
                    Info = foundInfo;
                    IsBusy = false;
                });
            });
        }
    }
}
