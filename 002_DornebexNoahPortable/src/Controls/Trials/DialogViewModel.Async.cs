using System.Windows;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public partial class DialogViewModel
    {
    }
}
