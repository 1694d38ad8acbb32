/*
 * Backs a dialog for creating a seed accession: the constructor fills the area list from the
 * user's areas and loads species in the background, choosing a default entry in each. SaveCommand
 * enables only when a code, a real area and a real species are chosen, then sends the accession
 * with an empty pedigree to the service. On success it passes the returned accession to
 * OnAccessionCreated and closes Window; otherwise it shows an error box. Window must be assigned
 * before saving, since both outcomes use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    #region Using directives

    using System.Windows;
    using System.Windows.Controls;

    using Dornebex.Noah.Portable.Dialogs;

    #endregion

    public class CreateAccessionViewModel: BaseModel
    {
        public CreateAccessionViewModel()
        {
            this.ListAreas = new List<Area>();

            // Each area the user holds is resolved through CacheObject by its IdArea, keeping the
            // user's order.
            foreach(var n in Global.User.Areas)
            {
                this.ListAreas.Add(CacheObject.LoadArea(n.IdArea));
            }

            // A blank placeholder goes first only when there is a real choice to make. With three
            // areas the list becomes four, the blank is selected and the user must pick one. With
            // one area there is no placeholder and that area is preselected.
            if (this.ListAreas.Count > 1)
            {
                this.ListAreas.Insert(
                    0, new Area
                       {
                           Code = string.Empty
                       });
            }

            if (ListAreas.Count > 0)
            {
                this.SelectedArea = this.ListAreas[0];
            }

            // The area selector is locked when there is at most one entry, so a single area cannot
            // be changed. With no areas nothing is selected and the save guard never passes.
            this.AreaEnabled = ListAreas.Count>1;

            // The callback's second argument is ignored. The list is built fully before it is
            // published.
            CacheObject.ListTypeSpeciesAsync(
                                            Guid.Empty,
                                            (l, e) =>
                {
                    // Species that fail to resolve, giving null, are dropped, and the rest are
                    // sorted by common name.
                    var list = new List<TypeSpecies>(
                        l.Select(x => CacheObject.LoadTypeSpecies(x)).Where(y => y != null).OrderBy(y => y.CommonName));

                    if (list.Count > 1)
                    {
                        list.Insert(0, new TypeSpecies());
                    }

                    // The list and its default selection are set together inside Global.Action
                    // rather than directly in the callback.
                    Global.Action(
                              () =>
                        {
                            this.ListSpecies = list;

                            if (list.Count > 0)
                            {
                                this.SelectedSpecies = list[0];
                            }
                        });
                });

            this.SaveCommand = new SimpleCommand(
                (_) =>
                    {
                        // The guard rejects placeholder entries by their Guid.Empty Id, so the
                        // blank first row of either list counts as no selection.
                        if (string.IsNullOrEmpty(this.Code))
                            return false;
                        if (this.SelectedArea == null || SelectedArea.Id == Guid.Empty)
                            return false;
                        if (this.SelectedSpecies == null || SelectedSpecies.Id == Guid.Empty)
                            return false;

                        return true;
                    },
                (_) =>
                    {
                        // A fresh Id is generated here. The same Id links the pedigree to this
                        // accession.
                        Accession newAccession = new Accession
                                                 {
                                                     Code = this.Code,
                                                     Id = Guid.NewGuid(),
                                                     IsNew = true,
                                                     RegistryDate = DateTime.UtcNow,
                                                     IdCompany = Global.Company.Id,
                                                     IdSpecies = this.SelectedSpecies.Id,
                                                     Type = AccessionType.Seed,
                                                     IdsAreas = new Guid[] { this.SelectedArea.Id }
                                                 };

                        Pedigree pedigree = new Pedigree
                                            {
                                                IdAccession = newAccession.Id,
                                                IsNew = true,
                                            };

                        try
                        {
                            // The accession and its pedigree are sent in one call. A null result
                            // is treated as failure, just like a service fault.
                            var accession = Global.CallAPI<Accession>(
                                x => x.SaveAccessionFull(
                                    newAccession,
                                    pedigree,
                                    null),
                                true);

                            if (accession != null)
                            {
                                // Subscribers receive the accession returned by the service, not
                                // the locally built one, before the window closes.
                                this.OnAccessionCreated?.Invoke(accession);
                                this.Window.Close();
                            }
                            else
                            {
                                NoahMessageBox.Show(
                                    "Error creating accession.",
                                    NoahMessageBox.TypeButton.Ok,
                                    NoahMessageBox.TypeIcon.Error,
                                    this.Window);
                            }
                        }
                        catch (System.ServiceModel.FaultException<NoahException> ex)
                        {
                            NoahMessageBox.Show(
                                "Error creating accession." + Environment.NewLine + Global.GetNoahErrorDescription(ex),
                                NoahMessageBox.TypeButton.Ok,
                                NoahMessageBox.TypeIcon.Error,
                                this.Window);
                        }
                    });

            // Registers the three properties the guard reads with the command, with this model as
            // their source.
            this.SaveCommand.AddPropertyDependency("Code", this);
            this.SaveCommand.AddPropertyDependency("SelectedArea", this);
            this.SaveCommand.AddPropertyDependency("SelectedSpecies", this);
        }

        public Window Window { get; set; }

        string code;

        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                // Strings compare by value, so assigning an equal code raises nothing.
                if (code != value)
                {
                    code = value;
                    RemoveError("Code");
                    RaisePropertyChanged("Code");
                }
            }
        }
        
        public List<Area> ListAreas { get; set; }

        Area selectedArea;

        public Area SelectedArea
        {
            get
            {
                return selectedArea;
            }

            set
            {
                // Reference comparison means a different Area object with the same data still
                // counts as a change.
                if (! ReferenceEquals(selectedArea, value))
                {
                    selectedArea = value;
                    RemoveError("SelectedArea");
                    RaisePropertyChanged("SelectedArea");
                }
            }
        }

        bool areaEnabled;
        public bool AreaEnabled
        {
            get
            {
                return this.areaEnabled;
            }

            set
            {
                if (this.areaEnabled != value)
                {
                    this.areaEnabled = value;
                    RemoveError("AreaEnabled");
                    RaisePropertyChanged("AreaEnabled");
                }
            }
        }

        List<TypeSpecies> listSpecies;

        public List<TypeSpecies> ListSpecies
        {
            get
            {
                return this.listSpecies;
            }

            set
            {
                if (! ReferenceEquals(this.listSpecies, value))
                {
                    this.listSpecies = value;
                    RemoveError("ListSpecies");
                    RaisePropertyChanged("ListSpecies");
                }
            }
        }

        TypeSpecies selectedSpecies;

        public TypeSpecies SelectedSpecies
        {
            get
            {
                return this.selectedSpecies;
            }

            set
            {
                if (! ReferenceEquals(this.selectedSpecies, value))
                {
                    this.selectedSpecies = value;
                    RemoveError("SelectedSpecies");
                    RaisePropertyChanged("SelectedSpecies");
                }
            }
        }

        /// <summary>
        /// A public delegate field that the caller sets to learn of the created accession. It is
        /// optional, since the invoke is null-conditional.
        /// </summary>
        public Action<Accession> OnAccessionCreated;

        public SimpleCommand SaveCommand { get; set; }
    }
}
