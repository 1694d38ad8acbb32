using System;
using System.Globalization;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.Characterization
{
    /// <summary>
    /// The editor's values on their way to the service: what the save hands to the contracts.
    /// </summary>
    [Collection("Global")]
    public class SaveValuesTests
    {
        [Fact]
        public void ALoadedNumberAsTheCellShowsItFindsItsValueWhenSaved()
        {
            // A cell shows a loaded integer with group separators ("N0") and a decimal with a point
            // (invariant culture), whatever the user's culture; saving it finds the data value of
            // the number it stands for.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                Guid idInt = Guid.NewGuid(), idDecimal = Guid.NewGuid();
                Global.Cache.Add("DataIntId.1234", (Guid?)idInt);
                Global.Cache.Add("DataDecimalId." + 1234.50m.ToString("G"), (Guid?)idDecimal);

                var value = new CharacterizationDataValue { UIValue = "1,234" };
                value.SetIdDataValue(new DataDefinition { Type = DataType.Int });
                Assert.Equal(idInt, value.IdDataValue);

                value = new CharacterizationDataValue { UIValue = "1234.50" };
                value.SetIdDataValue(new DataDefinition { Type = DataType.Decimal });
                Assert.Equal(idDecimal, value.IdDataValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
