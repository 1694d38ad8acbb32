// Placeholders: the plainest classes that let the program's start compile and run. Each belongs to
// a later piece of work (its screen, the characterization editor, the offline database), which
// replaces it here with the real class.
using System;
using System.Collections.Generic;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    public class Dialog : Window { }
}

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    // The photo gallery (its XAML and view model belong to the files work): it shows nothing.
    public class Dialog : Window
    {
        public DialogViewModel ViewModel
        {
            get { return DataContext as DialogViewModel; }
            set { DataContext = value; }
        }
    }

    public class DialogViewModel : BaseModel
    {
        public DataFileValue DataFileValue { get; set; }
        public long? IdOfflineWork { get; set; }
        public bool ReadOnly { get; set; }
    }
}

namespace Dornebex.Noah.Portable.Dialogs
{
    // The audio recorder (its XAML belongs to the files work): it records nothing; EditCommand
    // takes the recording to edit.
    public class AudioRecorderDialog : Window
    {
        public AudioRecorderDialogViewModel ViewModel { get; } = new AudioRecorderDialogViewModel();
    }

    public class AudioRecorderDialogViewModel : BaseModel
    {
        public AudioRecorderDialogViewModel()
        {
            EditCommand = new SimpleCommand(o => true, o => DataFileValue = o as DataFileValue);
        }

        public DataFileValue DataFileValue { get; set; }
        public SimpleCommand EditCommand { get; }
    }
}
