using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.NoahWebService;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.Dialogs {
    public enum CharacterizationDialogModeEnum
    {

        /// <summary>
        /// As a DataGrid
        /// </summary>
        DataGrid,
        DataGridFastScroll,
        /// <summary>
        /// Fast form mode
        /// </summary>
        Form,
        FormExpanded
    }

    /// <summary>
    /// NormalTemplate is the zero value and so the default.
    /// </summary>
    public enum CharacterizationDialogExtraDataTemplate
    {
        NormalTemplate,
        UpdatedAtTemplate
    }

    /// <summary>
    /// Custom column contract for the characterization dialog. Each hook returns false to signal
    /// failure; RecodeAccessionViewModel returns false from AfterCommit when saving or offline
    /// queueing fails.
    /// </summary>
    public interface ICharacterizationDialogCustomColumnDataContext
    {
        CharacterizationDialogViewModel.CharacterizationItem Row { get; set; }
        CharacterizationDialogCustomColumn CustomColumn { get; set; }
        bool Validate();
        bool BeforeCommit();
        bool AfterCommit();
        bool Execute();
        bool BeforeGoOffline();
        CharacterizationGroupExtra GetExtra();
    }

    /// <summary>
    /// A custom column's cell data context that reports its own changes; the view model copies
    /// IsChanged to the row it belongs to.
    /// </summary>
    public interface ICharacterizationDialogCustomDataContextIsChanged
    {
        CharacterizationDialogViewModel.CharacterizationItem Row { get; set; }
        bool IsChanged { get; set; }
    }

}
