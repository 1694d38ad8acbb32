/*
 * Typed settings over the ApplicationSettingsBase store, where each property reads or writes the
 * base indexer under its own name through nameof. The property name is therefore the stored key,
 * and renaming a property makes it read its default instead of any value stored under the old
 * name. Each DefaultSettingValue is text that the base class turns into the property's type when
 * nothing is stored yet. User-scoped properties have setters; application-scoped ones only have
 * getters.
 */
using System.Configuration;

namespace Dornebex.Noah.Portable.Properties
{
    /// <summary>
    /// The program's settings. User-scoped ones are read and written by the menus and screens and
    /// kept per user by Save(); application-scoped ones are read-only and come from the program's
    /// .config file (set by whoever installs it).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so calls from several threads go through a lock.
        /// Every caller shares this Default, so a value set in one place is seen everywhere, and
        /// Save on it writes all pending user-scoped changes together.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default text "Default" is stored as a string, and the cast in the getter must match
        /// the property type, because the indexer returns object.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Default")]
        public string CurrentTheme
        {
            get { return (string)this[nameof(CurrentTheme)]; }
            // Assigning only changes the in-memory value; it is kept for the next run only once
            // Save is called on Default.
            set { this[nameof(CurrentTheme)] = value; }
        }

        /// <summary>
        /// Has no setter, because application-scoped values can't be written through
        /// ApplicationSettingsBase at run time; they change only in the .config file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool RemoveZoneIdentifierFromFiles => (bool)this[nameof(RemoveZoneIdentifierFromFiles)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string UpdateCompany => (string)this[nameof(UpdateCompany)];

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SoundBeepOnPressEnter
        {
            get { return (bool)this[nameof(SoundBeepOnPressEnter)]; }
            set { this[nameof(SoundBeepOnPressEnter)] = value; }
        }

        /// <summary>
        /// Getter only, like the other application-scoped flags, so no menu can turn it off at run
        /// time.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowAutoSave => (bool)this[nameof(AllowAutoSave)];

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultInputAudioDevice
        {
            get { return (string)this[nameof(DefaultInputAudioDevice)]; }
            set { this[nameof(DefaultInputAudioDevice)] = value; }
        }

        /// <summary>
        /// The text "5" becomes the int 5. Nothing here bounds the value, so a zero or negative
        /// number set by a caller is stored and returned unchanged.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int AutoSaveMinutesOnline
        {
            get { return (int)this[nameof(AutoSaveMinutesOnline)]; }
            set { this[nameof(AutoSaveMinutesOnline)] = value; }
        }

        /// <summary>
        /// A separate key from AutoSaveMinutesOnline, so changing one leaves the other at its
        /// stored or default value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int AutoSaveMinutesOffline
        {
            get { return (int)this[nameof(AutoSaveMinutesOffline)]; }
            set { this[nameof(AutoSaveMinutesOffline)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CharacterizatorSaveGoesToFastScrollView
        {
            get { return (bool)this[nameof(CharacterizatorSaveGoesToFastScrollView)]; }
            set { this[nameof(CharacterizatorSaveGoesToFastScrollView)] = value; }
        }

        /// <summary>
        /// Kept as a string rather than an enum, so any text in the .config file reaches callers as
        /// it is.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Off")]
        public string AutoNextMode => (string)this[nameof(AutoNextMode)];

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoOpenOnSearch
        {
            get { return (bool)this[nameof(AutoOpenOnSearch)]; }
            set { this[nameof(AutoOpenOnSearch)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Horizontal")]
        public string InterfaceSettingsCharacterizationHeaderOrientation
        {
            get { return (string)this[nameof(InterfaceSettingsCharacterizationHeaderOrientation)]; }
            set { this[nameof(InterfaceSettingsCharacterizationHeaderOrientation)] = value; }
        }

        /// <summary>
        /// The default text "2" becomes the int 2, and there is no range check on values set later.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int ColumnsInExpandedForm
        {
            get { return (int)this[nameof(ColumnsInExpandedForm)]; }
            set { this[nameof(ColumnsInExpandedForm)] = value; }
        }

        /// <summary>
        /// The text "1" becomes the double 1.0. Each of the four zoom scales is its own key, so
        /// changing one leaves the other three alone.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ZoomScaleDataGrid
        {
            get { return (double)this[nameof(ZoomScaleDataGrid)]; }
            set { this[nameof(ZoomScaleDataGrid)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ZoomScaleFastScroll
        {
            get { return (double)this[nameof(ZoomScaleFastScroll)]; }
            set { this[nameof(ZoomScaleFastScroll)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ZoomScaleShowAsForm
        {
            get { return (double)this[nameof(ZoomScaleShowAsForm)]; }
            set { this[nameof(ZoomScaleShowAsForm)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ZoomScaleShowAsFormExpanded
        {
            get { return (double)this[nameof(ZoomScaleShowAsFormExpanded)]; }
            set { this[nameof(ZoomScaleShowAsFormExpanded)] = value; }
        }

        /// <summary>
        /// Read-only and false unless the .config file says otherwise.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool TrialsLoadRepetitions => (bool)this[nameof(TrialsLoadRepetitions)];

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CharacterizationModifiersAddDenominations
        {
            get { return (bool)this[nameof(CharacterizationModifiersAddDenominations)]; }
            set { this[nameof(CharacterizationModifiersAddDenominations)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CharacterizationModifiersAddSummaryCharacteristics
        {
            get { return (bool)this[nameof(CharacterizationModifiersAddSummaryCharacteristics)]; }
            set { this[nameof(CharacterizationModifiersAddSummaryCharacteristics)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CharacterizationModifiersAddPedigree
        {
            get { return (bool)this[nameof(CharacterizationModifiersAddPedigree)]; }
            set { this[nameof(CharacterizationModifiersAddPedigree)] = value; }
        }

        /// <summary>
        /// A plain string; any structure inside it is up to the code that reads and writes this
        /// setting.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string NewFeatureHintsShown
        {
            get { return (string)this[nameof(NewFeatureHintsShown)]; }
            set { this[nameof(NewFeatureHintsShown)] = value; }
        }
    }
}
