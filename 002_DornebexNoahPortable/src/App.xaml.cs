// Placeholder until the start issue writes the real application.
using System.Windows;

namespace Dornebex.Noah.Portable
{
    public partial class App : Application
    {
    }
}
