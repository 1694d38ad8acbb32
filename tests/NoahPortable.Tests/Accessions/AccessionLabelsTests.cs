using System;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using Item = Dornebex.Noah.Portable.Controls.Accessions.AccessionPedigreeLabel;

namespace NoahPortable.Tests.Accessions
{
    /// <summary>
    /// The labels' text builders. What is cached stands for what the service gave before.
    /// </summary>
    [Collection("Global")]
    public class AccessionLabelsTests : IDisposable
    {
        /// <summary>
        /// Clears the company set by the pedigree test so that it does not carry over to the next
        /// test in the Global collection.
        /// </summary>
        public void Dispose()
        {
            Global.Company = null;
        }

        /// <summary>
        /// Caches the accession under the same key form, "Accession." plus its id in N format, that
        /// a lookup by id reads. A fresh Guid keeps each call's entry apart from entries left by
        /// other tests.
        /// </summary>
        private static Accession Cached(string filial, AccessionPedigreeInfo pedigree = null)
        {
            var accession = new Accession { Id = Guid.NewGuid(), FilialLabel = filial, PedigreeInfo = pedigree };
            Global.Cache.Add("Accession." + accession.Id.ToString("N"), accession);
            return accession;
        }

        [Fact]
        public void OriginsTextGroupsBranchesInPedigreeOrderOrShowsTheOnlyOrigin()
        {
            // An empty pedigree is enough here, because the origins are passed in and not read
            // from the cache.
            var accession = Cached(null, new AccessionPedigreeInfo());
            var origins = new[]
            {
                new AccessionOrigin { Code = "C", Count = 1, Branch = AccessionOriginBranch.Male },
                new AccessionOrigin { Code = "A", Count = 1, Branch = AccessionOriginBranch.Female },
                new AccessionOrigin { Code = "B", Count = 3, Branch = AccessionOriginBranch.Female },
            };

            // The male origin is listed first but printed last: female branches come before male
            // ones. A count shows in parentheses only above one, so B prints as B(3) and A as A.
            Assert.Equal("♀▶A B(3) ♂▶C", AccessionOriginsLabel.GetStringLabel(accession.Id, origins));
            // With IsOnlyOneOrigin set, no branch sign is printed before the arrow.
            Assert.Equal("▶A", AccessionOriginsLabel.GetStringLabel(accession.Id, new[] { new AccessionOrigin { Code = "A", Count = 1, IsOnlyOneOrigin = true } }));
            Assert.Equal("", AccessionOriginsLabel.GetStringLabel(accession.Id, null));
        }

        /// <summary>
        /// Maps each pedigree item to a token: a label's text with "(bold)" when its weight equals
        /// FontWeights.Bold, "_" for a space, an icon's file name plus a colon, an accession's code
        /// prefixed with "-" when it has no id (nothing to link to), and the origins item's flags
        /// and codes.
        /// </summary>
        private static string Describe(object item)
        {
            switch (item)
            {
                case Item.ItemLabel label: return label.Text + (Equals(label.FontWeight, FontWeights.Bold) ? "(bold)" : "");
                case Item.ItemSpace _: return "_";
                case Item.ItemIcon icon: return System.IO.Path.GetFileNameWithoutExtension(icon.Image) + ":";
                // A Guid.Empty id means the item names an accession it cannot point to. The male
                // parent below, which has no id, gives "-?".
                case Item.ItemAccession acc: return (acc.Id == Guid.Empty ? "-" : "") + acc.Code;
                case Item.ItemOrigins o: return $"origins wrap={o.WrapItems} navigate={o.AllowNavigate} {string.Join(",", o.Origins.Select(x => x.Code))}";
            }
            return item.ToString();
        }

        [Fact]
        public void PedigreeItemsShowFilialsBackcrossParentsOriginAndOrigins()
        {
            // Cleared again by Dispose.
            Global.Company = new Company { Id = Guid.NewGuid() };
            var female = Cached("F1");
            var origin = Cached(null);
            var cross = new AccessionPedigreeInfo { Backcross = 2, IdAccessionFemale = female.Id, AccessionFemaleCode = "MUM", IdOriginAccession = origin.Id, OriginAccessionCode = "ORI" };
            var accession = Cached("F2", cross);
            // The accession's id exists only after Cached creates it. This sets it on the same
            // pedigree object, which the cached accession already references.
            cross.IdAccession = accession.Id;
            Global.Cache.Add("AccessionPedigreeInfo." + accession.Id.ToString("N"), cross);
            // The origins are read from their own cache entry under this key, not from the
            // pedigree.
            Global.Cache.Add($"ListAccessionOrigins.{accession.Id:N}.False", new[] { new AccessionOrigin { Code = "X", IdAccession = Guid.NewGuid() }, new AccessionOrigin { Code = "Y", IdAccession = Guid.NewGuid() } });

            // With these flags, both filial labels appear: F2 (bold, with a trailing space) for
            // the accession and F1 before the female's code. The origins item wraps and does not
            // navigate.
            Assert.Equal(new[] { "F2 (bold)", "BC2(bold)", "_", "Female:", "F1 MUM", "Male:", "-?", "Origin:", "ORI", "origins wrap=True navigate=False X,Y" },
                Item.GetListItems(accession.Id, true, false, true, true).Select(Describe));
            // Flipping all four flags drops both filial labels, turns wrapping off and turns
            // navigation on. The backcross label and the parents stay.
            Assert.Equal(new[] { "BC2(bold)", "_", "Female:", "MUM", "Male:", "-?", "Origin:", "ORI", "origins wrap=False navigate=True X,Y" },
                Item.GetListItems(accession.Id, false, true, false, false).Select(Describe));

            // The same lot as mother and father is a previous lot; its code is shown once, after the origin's icon.
            var lot = new AccessionPedigreeInfo { IdAccession = Guid.NewGuid(), IdAccessionFemale = origin.Id, IdAccessionMale = origin.Id, AccessionFemaleCode = "ORI", IdOriginAccession = origin.Id, OriginAccessionCode = "ORI" };
            Global.Cache.Add("AccessionPedigreeInfo." + lot.IdAccession.ToString("N"), lot);
            Global.Company = new Company { Id = Guid.Parse("692512C3-133D-4DCC-AC4F-43F7CFA7FEE2") };
            // No Accession entry and no origins list are cached for this lot, and no filial label
            // or origins item appears in its items.
            Assert.Equal(new[] { "Previous:", "", "Origin:", "ORI" }, Item.GetListItems(lot.IdAccession, false, false, false, false).Select(Describe));
        }
    }
}
