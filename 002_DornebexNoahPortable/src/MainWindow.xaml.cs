/*
 * Main launcher window of the portable client. Its buttons open the module dialogs, each created
 * on first use, kept in a field and hidden instead of closed until the main window itself starts
 * closing; the static `exit` flag carries that signal from `MainWindow_Closing` to the dialogs'
 * `Closing` handler. A static thread-pool timer pings the server every minute and logs in again or
 * restarts the API binding when the ping fails. A settings menu persists the Enter beep, the audio
 * input device, the autosave interval, the theme and a per-user run-at-start registry entry. Each
 * activation refreshes the offline-upload marker and rebuilds the restore-autosave menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Portable.Controls.Accessions;
using Dornebex.Noah.Portable.Controls.CharacterizationOffline;
using Dornebex.Noah.Portable.Controls.GerminationTasks;
using Dornebex.Noah.Portable.Controls.StockControl;
using Dornebex.Noah.Portable.Controls.Trials;
using Dornebex.Noah.Portable.Controls.InventoryTasks;
using Dornebex.Noah.Portable.Controls.Researches.ResearchGermination;
using Dornebex.Noah.Portable.Controls.Researches.PlantCrosses;
using Dornebex.Noah.Portable.Controls.Researches.ResearchPlants;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Newtonsoft.Json;
using Microsoft.Win32;
using UtilitiesLibrary.Data;
using NAudio.Wave;

namespace Dornebex.Noah.Portable
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : NoahWindow
	{
		/// <summary>
		/// One timer shared by the whole process; it is created by the static constructor, not per
		/// window, so it ticks even while no main window is open.
		/// </summary>
		private static System.Threading.Timer keepAlive;
		/// <summary>
		/// Marked volatile because it is read and written from thread-pool callbacks; it makes a
		/// tick return at once while the previous keep-alive call is still running.
		/// </summary>
		private static volatile bool callingKeepAlive = false;
		/// <summary>
		/// Stays false while the app runs so module dialogs only hide; `MainWindow_Closing` sets it
		/// to true so they can really close during shutdown.
		/// </summary>
		public static bool exit = false;

		/// <summary>
		/// Researches
		/// </summary>
		Controls.Researches.ResearchGermination.Dialog researchGermination;
		/// <summary>
		/// Each module dialog field holds a single instance, created lazily by its button handler
		/// and reused afterwards, so the dialog keeps its state between openings.
		/// </summary>
		Controls.Researches.PlantCrosses.Dialog plantCrosses;
		Controls.Researches.ResearchPlants.Dialog researchPlants;

		/// <summary>
		/// Accessions
		/// </summary>
		Controls.Accessions.Dialog accessions;
		/// <summary>
		/// StockControl
		/// </summary>
		Controls.StockControl.Dialog stockControl;
		/// <summary>
		/// Trials
		/// </summary>
		Controls.Trials.Dialog trials;
		/// <summary>
		/// GerminationTasks
		/// </summary>
		Controls.GerminationTasks.Dialog germinationTasks;
		/// <summary>
		/// InventoryTasks
		/// </summary>
		Controls.InventoryTasks.Dialog inventoryTasks;

		/// <summary>
		/// Dereferences `Global.User.Id`, so a user must already be logged in when the window is
		/// constructed.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			// Prepara para operar de forma correta o sistema de salvamento automatico (ira remover apenas os salvamentos feitos pelo mesmo usuario)
			AutoSaveOnlineDatabase.CleanAutoSave(Global.User.Id);

			Global.InstallWindowPlugins(this);
		}

		/// <summary>
		/// Runs once, before the type is first used, so the keep-alive timer starts with the first
		/// reference to `MainWindow`.
		/// </summary>
		static MainWindow()
        {
			StartKeepAliveTimer();
		}

		/// <summary>
		/// Inicia o Timer para realizar conexão com o servidor, para não cair a conexão e continuar atualizado.
		/// 	new Timer(10s, 1min)
		/// </summary>
		public static void StartKeepAliveTimer()
        {
			// The null check means repeated calls create no second timer; after
			// `StopKeepAliveTimer` a call creates a fresh one.
			if (keepAlive == null)
			{
				// The first tick comes 10 seconds after creation, then one every minute.
				keepAlive = new System.Threading.Timer(KeepAlive_Tick, null, new TimeSpan(0, 0, 10), new TimeSpan(0, 1, 0));
			}
		}

		/// <summary>
		/// StopKeepAliveTimer() Para o Timer de conexão com o servidor.
		/// </summary>
		public static void StopKeepAliveTimer()
        {
			if (keepAlive != null)
			{
				// The field is cleared after disposing so that `StartKeepAliveTimer` can create
				// the timer again.
				keepAlive.Dispose();
				keepAlive = null;
            }
        }

		/// <summary>
		/// Runs on a thread-pool thread, not the UI thread. In the connection check, `!` applies to
		/// the nullable flag before `??`, so a null (unknown) state lets the tick go on; only an
		/// explicit false stops it.
		/// </summary>
		private static void KeepAlive_Tick(object state)
		{
			// Só prossegue se a empresa estiver definida e não for nova.
			if (Global.Company?.IsNew ?? true) return;

			// Se não tiver conexão com Noah, sai.
			if (!Global.TestInternetConnectionToNoah.ConnectionAvailable ?? false) return;

			// Se ainda estiver executando a última chamada, sai.
			if (callingKeepAlive) return;

			// Sinaliza ao Tick que estamos assumindo a API.
			callingKeepAlive = true;

            // Any exception from the call stops and restarts the API binding. The finally block
            // clears the busy flag even then, so later ticks are not blocked for good.
            try
            {
				// When the keep-alive call reports false, the session is rebuilt by logging in
				// again with the stored user's credentials, if a user is set.
				if (!Global.CallAPI(x => x.KeepAlive(), false))
				{
					if (Global.User != null)
						Global.Login(Global.User.Login, Global.User.Password, null);
				}
			}
			catch (Exception)
			{
				// Aborta a BasicHttpBinding
				Global.StopAPI();

				// Starta a BasicHttpBinding novamente, para garantir que está no ar
				Global.StartAPI(false);
			}
			finally
			{
				// Sinaliza ao Tick que liberamos a API.
				callingKeepAlive = false;
			}
		}

		/// <summary>
		/// Same pattern as the other module buttons: create and hook the dialog once, then `Show`
		/// brings back the same hidden instance on later clicks.
		/// </summary>
		private void btnResearchGerminations_Click(object sender, RoutedEventArgs e)
		{
			if (researchGermination == null)
			{
				researchGermination = new Controls.Researches.ResearchGermination.Dialog();
				Configure(researchGermination);
			}
			researchGermination.Show();
		}

		private void btnResearchPlantCrosses_Click(object sender, RoutedEventArgs e)
		{
			if (plantCrosses == null)
			{
				plantCrosses = new Controls.Researches.PlantCrosses.Dialog();
				Configure(plantCrosses);
			}
			plantCrosses.Show();
		}

		private void btnResearchPlants_Click(object sender, RoutedEventArgs e)
		{
			if (researchPlants == null)
			{
				researchPlants = new Controls.Researches.ResearchPlants.Dialog();
				Configure(researchPlants);
			}
			researchPlants.Show();
		}

		/// <summary>
		/// Hooks `Closing` so that the user closing the dialog hides it, which keeps the cached
		/// field valid for the next `Show`.
		/// </summary>
		private void Configure(Window window)
		{
			window.Closing += Window_Closing;
		}

		/// <summary>
		/// Cancels the close and hides the window while `exit` is false; once the main window is
		/// closing, the close goes ahead normally.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!exit)
			{
				e.Cancel = true;
				(sender as Window).Hide();
			}
		}

		/// <summary>
		/// Brings the main window back to the front when a sub-window it handles has closed.
		/// </summary>
		private void SubWindow_Closed(object sender, EventArgs e)
		{
			ShowMe();
		}

		private void btnAccession_Click(object sender, RoutedEventArgs e)
		{
			if (accessions == null)
			{
				accessions = new Controls.Accessions.Dialog();
				Configure(accessions);
			}
			accessions.Show();
		}

		private void btnStockControl_Click(object sender, RoutedEventArgs e)
		{
			if (stockControl == null)
			{
				stockControl = new Controls.StockControl.Dialog();
				Configure(stockControl);
			}
			stockControl.Show();
		}

		private void btnTrials_Click(object sender, RoutedEventArgs e)
		{
			if (trials == null)
			{
				trials = new Controls.Trials.Dialog();
				Configure(trials);
			}
			trials.Show();
		}

		/// <summary>
		/// Unlike the other modules, a new offline characterization dialog is created on every
		/// click and not passed to `Configure`, so several can be open and each really closes.
		/// </summary>
		private void btnCharacterizationOffline_Click(object sender, RoutedEventArgs e)
		{
			Controls.CharacterizationOffline.Dialog characterization = new Controls.CharacterizationOffline.Dialog();
			characterization.Show();
		}

		private void btnGerminationTask_Click(object sender, RoutedEventArgs e)
		{
			if (germinationTasks == null)
			{
				germinationTasks = new Controls.GerminationTasks.Dialog();
				Configure(germinationTasks);
			}
			germinationTasks.Show();
		}

		private void btnInventoryTask_Click(object sender, RoutedEventArgs e)
		{
			if (inventoryTasks == null)
			{
				inventoryTasks = new Controls.InventoryTasks.Dialog();
				Configure(inventoryTasks);
			}
			inventoryTasks.Show();
		}

		/// <summary>
		/// Opens the button's context menu on a normal click; the sender must be a `Button` that
		/// has a `ContextMenu`.
		/// </summary>
		private void MenuButton_Click(object sender, RoutedEventArgs e)
		{
			(sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Reads the settings again on every opening, so the menu reflects values changed elsewhere
        /// since the last time.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
			menuSoundBeepOnPressEnter.IsChecked = Properties.Settings.Default.SoundBeepOnPressEnter;
			menuAutoSave.IsEnabled = Properties.Settings.Default.AllowAutoSave;
		}

        /// <summary>
        /// Flips the setting and plays the beep only when it was just turned on, as an audible
        /// check, then saves.
        /// </summary>
        private void menuSoundBeepOnPressEnter_Click(object sender, RoutedEventArgs e)
        {
			Properties.Settings.Default.SoundBeepOnPressEnter = !Properties.Settings.Default.SoundBeepOnPressEnter;
            if (Properties.Settings.Default.SoundBeepOnPressEnter)
            {
				Global.PlayBeepSound();
			}
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Flushes the log before `Environment.Exit`, which ends the process at once, taking with
		/// it the keep-alive timer thread and any hidden dialogs.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			// Fecha o log.
			Global.FlushLog();

			// Força o fechamento de todas as threads abertas aqui.
			Environment.Exit(0);
		}

		/// <summary>
		/// Brings the main window forward and gives it focus.
		/// </summary>
		private void ShowMe()
		{
			// Traz para frente a janela.
			Activate();
			this.Focus();
		}

		private void HideMe()
        {
        }

		/// <summary>
		/// Sets `exit` as the close begins, so the hidden dialogs' `Closing` handlers stop
		/// cancelling when they are shut down.
		/// </summary>
		private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			exit = true;
		}

		/// <summary>
		/// Runs each time the window gains focus, for example after returning from a dialog, so the
		/// upload marker and autosave list stay current.
		/// </summary>
		private void Window_Activated(object sender, EventArgs e)
		{
            // Obtém se há algum registro offline para subir.
            imgCharacterizationOfflineNeedUpload.Visibility = CharacterizationOfflineDatabase.GetNeedUpload() ? Visibility.Visible : Visibility.Collapsed;

			UpdateButtonRestoreAutoSave();
		}

		/// <summary>
		/// Rebuilds the restore menu from scratch from the current user's autosaves. Each autosave
		/// gets an item with Open and Delete sub-items carrying the record in `Tag`. With no
		/// autosaves, the button and its menu are removed.
		/// </summary>
		private void UpdateButtonRestoreAutoSave()
        {
			List<AutoSaveOnline> list = AutoSaveOnlineDatabase.ListAutoSave(Global.User.Id);
            if (list.Count > 0)
            {
				ContextMenu contextMenu = new ContextMenu();
				// Uses the theme's small item height; when the resource is missing or is not a
				// double it falls back to NaN, which WPF treats as automatic height.
				double themeSmallHeight = (Application.Current.Resources["UserMinimumSizeSmall"] as double?) ?? double.NaN;

                foreach (var item in list)
                {
					// The header shows the update time converted to local time, as
					// day-month-two-digit-year and hour:minute, followed by a dash and the
					// autosave name.
					MenuItem menuAutoSave = new MenuItem() { Header = string.Format("{0:dd-MM-yy HH:mm} - {1}", item.UpdatedAt.ToLocalTime(), item.Name), Tag = item, Height = themeSmallHeight };

					MenuItem open = new MenuItem() { Header = "Open", Tag = item, Height = themeSmallHeight };
					open.Click += MenuRestoreAutoSaveOpen_Click;

					MenuItem delete = new MenuItem() { Header = "Delete", Tag = item, Height = themeSmallHeight };
					delete.Click += MenuRestoreAutoSaveDelete_Click;

					menuAutoSave.Items.Add(open);
					menuAutoSave.Items.Add(new Separator());
					menuAutoSave.Items.Add(delete);

					contextMenu.Items.Add(menuAutoSave);
				}

				btnRestoreAutoSave.ContextMenu = contextMenu;
				btnRestoreAutoSave.Visibility = Visibility.Visible;
			}
            else
            {
				btnRestoreAutoSave.ContextMenu = null;
				btnRestoreAutoSave.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// The prompt quotes the parent item's header, the timestamped label, and only Yes
		/// proceeds; No and Cancel both return without opening.
		/// </summary>
		private void MenuRestoreAutoSaveOpen_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem menuItem && menuItem.Tag is AutoSaveOnline menuItemData)
			{
				if (!(NoahMessageBox.TypeButton.Yes == NoahMessageBox.Show("Do you want to OPEN the autosave " + (menuItem.Parent as MenuItem).Header.ToString() + "?", NoahMessageBox.TypeButton.YesNoCancel, NoahMessageBox.TypeIcon.Info, this))) return;

				Dialogs.CharacterizationDialog.OpenAutoSave(menuItemData, this);
			}
		}

		private void MenuRestoreAutoSaveDelete_Click(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem menuItem && menuItem.Tag is AutoSaveOnline menuItemData)
			{
				if (!(NoahMessageBox.TypeButton.Yes == NoahMessageBox.Show("Do you want to DELETE the autosave " + (menuItem.Parent as MenuItem).Header.ToString() + "?", NoahMessageBox.TypeButton.YesNoCancel, NoahMessageBox.TypeIcon.Warning, this))) return;

				// After deleting, the menu is rebuilt so the removed entry disappears and the
				// button hides if it was the last one.
				AutoSaveOnlineDatabase.DeleteAutoSave(menuItemData.Id);
				UpdateButtonRestoreAutoSave();
			}
		}

		/// <summary>
		/// Syncs the run-at-start check mark with the registry before showing the new-feature hint
		/// beside the menu button.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			Global.ActivateWindow(this, 0, 5);

			UpdateRunAtStart();

			// Mostra uma aviso de novo recurso caso necessite.
			NewFeatureHint.Show("ChangeTheme1", "Now! you can change the theme, with this button", NewFeatureHintAlignMode.Left, this, menuButton);
        }

        /// <summary>
        /// Lists every wave-in device by index, from 0 to the device count minus 1, rebuilding the
        /// items on each opening. With no stored default, the first device is only marked as
        /// checked; the setting is not written until the user clicks an item.
        /// </summary>
        private void menuInputAudioDevices_SubmenuOpened(object sender, RoutedEventArgs e)
        {
			menuInputAudioDevices.Items.Clear();
			int waveInDevices = WaveIn.DeviceCount;
			string defaultInputAudioDevice = Properties.Settings.Default.DefaultInputAudioDevice;

			for (int waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++)
			{
				WaveInCapabilities deviceInfo = WaveIn.GetCapabilities(waveInDevice);

                // Se não constar nenhum dispositivo armazenado, armazena o primeiro disponível.
				if (string.IsNullOrEmpty(defaultInputAudioDevice))
				{
					defaultInputAudioDevice = deviceInfo.ProductName;
				}

				// Devices are matched by product name, so two devices with the same name would
				// both appear checked.
				MenuItem menuItem = new MenuItem() { Header = deviceInfo.ProductName, Tag = deviceInfo, IsChecked = deviceInfo.ProductName.Equals(defaultInputAudioDevice) };
				menuItem.Click += MenuSetDefaultInputAudioDevice_Click;
				menuInputAudioDevices.Items.Add(menuItem);
			}
		}

        private void MenuSetDefaultInputAudioDevice_Click(object sender, RoutedEventArgs e)
        {
			// Stores the product name rather than the device index, so the choice survives a
			// change in device order.
			if (sender is MenuItem menuItem && menuItem.Tag is WaveInCapabilities waveInCapabilities)
            {
				Properties.Settings.Default.DefaultInputAudioDevice = waveInCapabilities.ProductName;
				Properties.Settings.Default.Save();
			}
        }

        /// <summary>
        /// Opens the menu only when `UpdateButtonRestoreAutoSave` has built one.
        /// </summary>
        private void btnRestoreAutoSave_Click(object sender, RoutedEventArgs e)
		{
            if (sender is Button button && button.ContextMenu != null)
            {
				button.ContextMenu.IsOpen = true;
			}
		}

        /// <summary>
        /// Flips the check mark by hand first, because `InstallRunAtStart` reads it to decide
        /// whether to add or remove the entry.
        /// </summary>
        private void menuRunAtStart_Click(object sender, RoutedEventArgs e)
        {
			this.menuRunAtStart.IsChecked = !this.menuRunAtStart.IsChecked;
			InstallRunAtStart();
        }

        private void UpdateRunAtStart()
        {
			// Opens the current user's Run key read-only; the item is checked when a value exists
			// under this executable's name.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", false))
			{
				string appName = GetAppInstallName(out string exeLocation);
				bool value = key.GetValue(appName) != null;

				this.menuRunAtStart.IsChecked = value;
			}
		}

		/// <summary>
		/// Adds the value only when it is absent and removes it only when present, so repeated
		/// calls do nothing extra; the command is the executable path followed by `/runatstart`.
		/// </summary>
		private void InstallRunAtStart()
        {
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
			{
				string appName = GetAppInstallName(out string exeLocation);

				if (this.menuRunAtStart.IsChecked)
				{
					if (key.GetValue(appName) == null)
					{
						key.SetValue(appName, exeLocation + " /runatstart");
					}
				}
				else
				{
					if (key.GetValue(appName) != null)
					{
						key.DeleteValue(appName);
					}
				}
			}
		}

        /// <summary>
        /// The entry name is a fixed prefix plus the hex MD5 of the assembly path, so copies in
        /// different folders get separate entries and a moved executable no longer matches its old
        /// one.
        /// </summary>
        private string GetAppInstallName(out string exeLocation)
        {
			exeLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
			return $"NOAHPORTABLE-{Cryptography.ToHexMD5(exeLocation)}";
		}

        /// <summary>
        /// Checks the item whose numeric `Tag` equals the online autosave minutes and unchecks the
        /// other numeric items; items without a numeric `Tag` are left alone.
        /// </summary>
        private void menuChangeAutoSaveCharacterization_SubmenuOpened(object sender, RoutedEventArgs e)
        {
			if (sender is MenuItem menuItem)
			{
                foreach (var item in menuItem.Items)
                {
					if (item is MenuItem menu)
					{
						if (menu.Tag != null && int.TryParse(menu.Tag.ToString(), out int minutes))
                        {
                            if (Properties.Settings.Default.AutoSaveMinutesOnline == minutes)
                            {
								menu.IsChecked = true;
                            }
                            else
                            {
								menu.IsChecked = false;
							}
						}
					}
                }
			}
		}

        private void menuChangeAutoSaveCharacterization_Click(object sender, RoutedEventArgs e)
        {
			// Items without a numeric `Tag` are ignored. One choice sets both the online and the
			// offline interval, and saving happens only when the value differs from the online
			// setting.
			if (sender is MenuItem menuItem && menuItem.Tag != null && int.TryParse(menuItem.Tag.ToString(), out int minutes))
			{
                if (!(Properties.Settings.Default.AutoSaveMinutesOnline == minutes))
				{
					Properties.Settings.Default.AutoSaveMinutesOnline = minutes;
					Properties.Settings.Default.AutoSaveMinutesOffline = minutes;
					Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// The menu item's `Tag` holds the theme URI; it is saved first so the choice persists,
        /// then applied right away.
        /// </summary>
        private void menuChangeTheme_Click(object sender, RoutedEventArgs e)
        {
			string uri = (sender as MenuItem).Tag as string;

			Properties.Settings.Default.CurrentTheme = uri;
			Properties.Settings.Default.Save();

			App.ThemeManager.ChangeTheme(uri);
		}

        private void menuTheme_SubmenuOpened(object sender, RoutedEventArgs e)
        {
			string currentTheme = Properties.Settings.Default.CurrentTheme;

			foreach (var item in (sender as MenuItem).Items)
			{
				if (item is MenuItem menuItem)
                {
					string uri = (menuItem.Tag as string);
					// The "Default" item is relabelled with the company name on each opening,
					// which requires `Global.Company` to be set.
					if (uri == "Default")
					{
						menuItem.Header = "Corporative: " + Global.Company.Name;
                    }

					if (uri == currentTheme)
					{
						menuItem.IsChecked = true;
					}
                    else
                    {
						menuItem.IsChecked = false;
					}
				}
			}
		}
	}
}
