using System;
using System.IO;
using Directory = System.IO.Directory;
using File = System.IO.File;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.Accessions
{
    /// <summary>
    /// The accessions window's view model and the new accession's form. No server answers here:
    /// what is cached stands for what the service gave before.
    /// </summary>
    [Collection("Global")]
    public class AccessionsTests : IDisposable
    {
        /// <summary>
        /// The random 8-hex-digit suffix keeps this code's "Accession." cache key from matching an
        /// entry left by another test.
        /// </summary>
        private readonly Accession accession = new Accession { Id = Guid.NewGuid(), Code = "A" + Guid.NewGuid().ToString("N").Substring(0, 8) };
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));
        private readonly Accession parent = new Accession { Id = Guid.NewGuid(), Code = "P" + Guid.NewGuid().ToString("N").Substring(0, 8) };

        public AccessionsTests()
        {
            // The view models do their loading on this pool, so nothing in these tests finishes
            // without it.
            Global.ThreadPool.Start("Tests");
            // The accession is cached by code, because the tests load it by typed code. The parent
            // is cached by id, because it is loaded by the id clicked in a pedigree.
            Global.Cache.Add("Accession." + accession.Code, accession);
            Global.Cache.Add("Accession." + parent.Id.ToString("N"), parent);
        }

        public void Dispose()
        {
            Global.User = null;
            Global.Company = null;
            Global.ApplicationDirectory = null;
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        /// <summary>
        /// Types a code and runs the load command the way the window would. It fails the test if
        /// the command is disabled or if loading is still busy after 10 seconds.
        /// </summary>
        private static DialogViewModel Load(string code)
        {
            var vm = new DialogViewModel { AccessionToLoad = code };
            Assert.True(vm.LoadAccessionCommand.CanExecute(null));
            vm.LoadAccessionCommand.Execute(null);
            // SpinUntil returns false on timeout, so a load that never ends fails here instead of
            // hanging.
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
            return vm;
        }

        [Fact]
        public void AnAccessionIsShownByItsCodeAndAParentClickedInItsPedigreeReplacesIt()
        {
            var info = new AccessionInfo { IdAccession = accession.Id };
            // The info is cached under the accession's id with the suffix ".NULL". The test only
            // shows that it is picked up from that key.
            Global.Cache.Add($"AccessionInfo.{accession.Id:N}.NULL", info);

            // The padding spaces must be trimmed: the assertion below expects the bare code back
            // in AccessionToLoad.
            var vm = Load(" " + accession.Code + " ");

            Assert.Same(accession, vm.Accession);
            Assert.Same(info, vm.Info);
            Assert.Equal(accession.Code, vm.AccessionToLoad);

            // A load by id, as from a pedigree click, replaces the accession and rewrites the
            // typed code to the parent's code.
            vm.LoadAccession(parent.Id);
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
            Assert.Same(parent, vm.Accession);
            Assert.Equal(parent.Code, vm.AccessionToLoad);
            Assert.False(vm.HasErrors);
        }

        [Fact]
        public void ACodeThatIsNotFoundSaysSoAndShowsNoAccession()
        {
            // An accession is loaded first, so the assertions below show that a failed lookup
            // clears what was already shown.
            var vm = Load(accession.Code);
            vm.AccessionToLoad = "NO" + accession.Code;
            vm.LoadAccessionCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));

            Assert.Null(vm.Accession);
            Assert.Null(vm.Info);
            Assert.Contains("NO" + accession.Code, vm.Status);
            // The error is attached to the AccessionToLoad property, so the code box itself is
            // marked invalid.
            Assert.NotEmpty(vm.GetErrors(nameof(vm.AccessionToLoad)));
        }

        /// <summary>
        /// The user holds only area ids. The form reads each Area from "Area.&lt;id&gt;" and the
        /// species ids from the list cached under Guid.Empty, then each species by id. The method
        /// returns once ListSpecies is filled by the background load.
        /// </summary>
        private static CreateAccessionViewModel NewAccessionForm(Area[] areas, TypeSpecies[] species)
        {
            Global.User = new User { Areas = areas.Select(x => new Area { IdArea = x.Id }).ToArray() };
            foreach (var area in areas)
                Global.Cache.Add("Area." + area.Id.ToString("N"), area);
            foreach (var item in species)
                Global.Cache.Add("TypeSpecies." + item.Id.ToString("N"), item);
            Global.Cache.Add("TypeSpecies.List." + Guid.Empty.ToString("N"), species.Select(x => x.Id).ToArray());

            var vm = new CreateAccessionViewModel();
            Assert.True(SpinWait.SpinUntil(() => vm.ListSpecies != null, 10000));
            return vm;
        }

        [Fact]
        public void ANewAccessionNeedsACodeAnAreaAndASpeciesChosenAmongSeveral()
        {
            var vm = NewAccessionForm(
                new[] { new Area { Id = Guid.NewGuid(), Code = "North" }, new Area { Id = Guid.NewGuid(), Code = "South" } },
                new[] { new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Tomato" }, new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Pepper" } });

            // A blank entry goes first in each list and is chosen: the user must pick.
            Assert.True(vm.AreaEnabled);
            Assert.Equal(new[] { "", "North", "South" }, vm.ListAreas.Select(x => x.Code));
            // The blank area has an empty Code, but the blank species has a null CommonName. The
            // species are sorted by name: given Tomato then Pepper, they show Pepper then Tomato.
            Assert.Equal(new[] { null, "Pepper", "Tomato" }, vm.ListSpecies.Select(x => x.CommonName));
            vm.Code = "X1";
            Assert.False(vm.SaveCommand.CanExecute(null));

            // Index 2 is South, because the blank entry is index 0. Below, index 1 of the species
            // is Pepper.
            vm.SelectedArea = vm.ListAreas[2];
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.SelectedSpecies = vm.ListSpecies[1];
            Assert.True(vm.SaveCommand.CanExecute(null));

            // Clearing the code alone disables saving again, even with an area and a species
            // chosen.
            vm.Code = "";
            Assert.False(vm.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void ASingleAreaAndASingleSpeciesAreChosenAlready()
        {
            var area = new Area { Id = Guid.NewGuid(), Code = "North" };
            var species = new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Tomato" };
            var vm = NewAccessionForm(new[] { area }, new[] { species });

            // With one area, its list is disabled and that very cached Area object is selected.
            // The single species is selected the same way, so only a code is needed.
            Assert.False(vm.AreaEnabled);
            Assert.Same(area, vm.SelectedArea);
            Assert.Same(species, vm.SelectedSpecies);
            vm.Code = "X1";
            Assert.True(vm.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void ASaveTheServiceDoesNotTakeIsLoggedAndEndsInTheErrorMessageNotInACreatedAccession()
        {
            // The log is written under this temp directory, so the test can read it without
            // touching the real one.
            Global.ApplicationDirectory = directory;
            Global.Company = new Company { Id = Guid.NewGuid() };
            var vm = NewAccessionForm(new[] { new Area { Id = Guid.NewGuid(), Code = "North" } }, new[] { new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Tomato" } });
            vm.Code = "X1";
            var created = false;
            vm.OnAccessionCreated = x => created = true;

            // The save is expected to throw: the existing comment below explains why the throw
            // marks the failure path.
            var error = Record.Exception(() => vm.SaveCommand.Execute(null));

            // The error message box needs WPF's Application, which Mono lacks: reaching it is the failure path.
            Assert.Contains("System.Windows.Application", error?.Message);
            Assert.False(created);
            // Log writes may be buffered, so the log is flushed before it is read. The file is
            // named by today's date under Logs.
            Global.FlushLog();
            var log = File.ReadAllText(Path.Combine(directory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            // The inline (?s:...) group lets the match span the lines between the CallAPI entry
            // and the method name.
            Assert.Matches("Global CallAPI: (?s:.*)SaveAccessionFull", log);
        }

        [Fact]
        public void ARecodeTheServiceDoesNotSaveStaysPending()
        {
            // The recode looks the accession up by id, so it is cached under that key as well as
            // by code.
            Global.Cache.Add("Accession." + accession.Id.ToString("N"), accession);
            var recode = new RecodeAccessionViewModel { IdAccession = accession.Id, OldCode = accession.Code, NewCode = "B1" };

            // Execute returns false because no service answers, and the recode is not applied.
            Assert.False(recode.Execute());
        }
    }
}
