/*
 * Code-behind for the audio recorder dialog, which holds an AudioRecorderDialogViewModel in its
 * DataContext. Mouse drags on the audio canvas become a selection in seconds on the view model's
 * AudioPlayer. The transcription text box and the view model's AudioTranscription are mirrored in
 * both directions. Once loaded, the window starts recording if no audio is available and only then
 * becomes enabled. Closing stops a running recording, and the view model is disposed after the
 * window has closed.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour AudioRecorderDialog.xaml
    /// </summary>
    public partial class AudioRecorderDialog : NoahWindow
    {
        /// <summary>
        /// DataContext is the only storage. The setter unhooks the old view model's PropertyChanged
        /// before replacing it, so a swapped-out model no longer drives the text box, and it gives
        /// the new model a back-reference to this window.
        /// </summary>
        public AudioRecorderDialogViewModel ViewModel
        {
            get
            {
                return DataContext as AudioRecorderDialogViewModel;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }

                DataContext = value;

                if (value != null)
                {
                    ViewModel.Window = this;
                    ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
                }
            }
        }

        public AudioRecorderDialog()
        {
            InitializeComponent();
          
            if (Global.IsInDesignMode)
                return;
            ViewModel = new AudioRecorderDialogViewModel();
            // The window stays disabled until the job queued in Window_Loaded has run.
            this.IsEnabled = false;
        }
        /// <summary>
        /// True only between a left-button press on the canvas and its release, so a drag that
        /// starts elsewhere never changes the selection.
        /// </summary>
        bool isSelecting = false;
        private void canvasAudioZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isSelecting = true;
            Point p = e.GetPosition(sender as Canvas);
            if (ViewModel.AudioPlayer.PlayerCanvasWidth > 0
                && ViewModel.AudioPlayer.TotalSeconds.HasValue)
            {
                // Converts the pixel x to seconds on the timeline: with x = 150, TotalSeconds = 60
                // and width = 600, the selection starts at 15 s.
                ViewModel.AudioPlayer.PlayerSelectionStart = p.X * ViewModel.AudioPlayer.TotalSeconds.Value / ViewModel.AudioPlayer.PlayerCanvasWidth;
                // Start equal to end is an empty selection, so the highlighted range collapses
                // until the mouse moves.
                ViewModel.AudioPlayer.PlayerSelectionEnd = ViewModel.AudioPlayer.PlayerSelectionStart;
                ViewModel.AudioPlayer.PlayerPosition = ViewModel.AudioPlayer.PlayerSelectionStart;
            }
        }

        private void canvasAudioZone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isSelecting = false;
        }

        private void canvasAudioZone_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && isSelecting)
            {
                Point p = e.GetPosition(sender as Canvas);
                if (ViewModel.AudioPlayer.PlayerCanvasWidth > 0
                    && ViewModel.AudioPlayer.TotalSeconds.HasValue)
                {
                    // Dragging left puts the end before the start; the view model's Min/Max
                    // handling keeps that valid.
                    ViewModel.AudioPlayer.PlayerSelectionEnd = p.X * ViewModel.AudioPlayer.TotalSeconds.Value / ViewModel.AudioPlayer.PlayerCanvasWidth;
                }
            }
            else
            {
                // A move without the left button pressed, for example after a release outside the
                // canvas, ends the drag.
                isSelecting = false;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AudioTranscription")
            {
                // Returning when the text already matches stops an endless loop with
                // txtAudioTranscription_TextChanged, which writes the text back to the view model.
                if (txtAudioTranscription.Text == ViewModel.AudioTranscription)
                    return;

                string currentTranscription = txtAudioTranscription.Text;
                txtAudioTranscription.Focus();

                txtAudioTranscription.Text = ViewModel.AudioTranscription;
                // When the new text extends the old one, only the added part is selected: "hello"
                // becoming "hello world" gives SelectionStart 5 and SelectionLength 6. Otherwise
                // the whole text is selected.
                if ((currentTranscription == string.Empty) || (ViewModel.AudioTranscription.StartsWith(currentTranscription)))
                {
                    txtAudioTranscription.SelectionStart = currentTranscription.Length;
                    txtAudioTranscription.SelectionLength = ViewModel.AudioTranscription.Length - currentTranscription.Length;
                }
                else
                {

                    txtAudioTranscription.SelectionStart = 0;
                    txtAudioTranscription.SelectionLength = ViewModel.AudioTranscription.Length;
                }
                txtAudioTranscription.ScrollToEnd();

            }
        }

        private void canvasAudioZone_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The player needs the canvas width to convert between seconds and pixels; until this
            // runs, those conversions fall back to 0.
            ViewModel.AudioPlayer.PlayerCanvasWidth = canvasAudioZone.ActualWidth;
        }

        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AudioPlayer.Play();
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AudioPlayer.Stop();
        }

        private void txtAudioTranscription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox t)
            {
                // Writes only on a real difference, so the echo from ViewModel_PropertyChanged
                // setting the same text raises nothing further.
                if (!t.Text.Equals(ViewModel.AudioTranscription))
                {
                    ViewModel.AudioTranscription = t.Text;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once no audio is available to play, recording starts on its own. The window is
            // enabled here in either case.
            Global.JobSchedule.AddDispatcher(100, () =>
            {
                if (!ViewModel.AudioPlayer.HasAudioAvailable)
                {
                    if (ViewModel.RecordCommand.CanExecute(null))
                        ViewModel.RecordCommand.Execute(null);
                }
                this.IsEnabled = true;
            });
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops a running recording before the window goes away.
            if (ViewModel.IsRecording)
            {
                if (ViewModel.StopRecordCommand.CanExecute(null))
                    ViewModel.StopRecordCommand.Execute(null);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ViewModel.Dispose();
        }
    }
}
