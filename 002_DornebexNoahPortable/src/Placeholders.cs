// Placeholders: the plainest classes that let the program's start compile and run. Each belongs to
// a later piece of work (its screen, the characterization editor, the offline database), which
// replaces it here with the real class.
using System.Windows;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public class Dialog : Window { }
}
