using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Net;
using CaldeRia;

namespace CaldeRia
{
    public partial class Captcha : UserControl
    {
        private FSM _fsm;
        private bool _imageError;
        private bool _textError;

        public int Cookie { get; set; } // Set in the MainView to pass FSM Captcha response data.
        public string ImageUrl { get; set; } // Set in the MainView to pass FSM Captcha response data.
        public string ImageRefreshUrl { get; set; } // Set in the MainView to pass FSM Captcha response data.
        public string TextUrl { get; set; } // Set in the MainView to pass FSM Captcha response data.
        public string TextRefreshUrl { get; set; } // Set in the MainView to pass FSM Captcha response data.

        /// <summary>
        /// Lets the user answer an image or text puzzle and passes the answer to the FSM with
        /// GoOnline. Set the URL and Cookie properties before the control loads, because loading
        /// immediately downloads from ImageUrl.
        /// </summary>
        public Captcha(FSM fsm)
        {
            InitializeComponent();

            this.DataContext = MainView.Current;
            _fsm = fsm;

            // Reset these on load, so that when hide/show is used these controls are in proper initial states.
            imagePuzzle.Source = null;
            textPuzzle.Content = null;

            // Connect_Button_Click sets this flag before moving the FSM, so a new Captcha built
            // while it is set warns before showing the next puzzle.
            if (Config.CaptchaJustAnswered)
            {
                MessageBox.Show(CaldeRia.Properties.Resources.CaptchaWrongResponse, CaldeRia.Properties.Resources.CaptchaWrongResponseTitle);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every load starts in image mode.
            SwitchToImageHyperlink_Click(null, null);
        }

        private void SwitchToImageHyperlink_Click(Object sender, RoutedEventArgs e)
        {
            imageCaptcha.Visibility = Visibility.Visible;
            textCaptcha.Visibility = Visibility.Collapsed;

            // Now re-check old errors and show or hide error text as needed.
            errorText.Visibility = (_imageError) ? Visibility.Visible : Visibility.Hidden;

            imagePuzzle.Visibility = Visibility.Hidden;
            imageDownLoadSpinner.Visibility = Visibility.Visible;
            imageDownLoadSpinner.StartAnimation();

            this.DownloadImagePuzzle( this.ImageUrl );
        }

        private void SwitchToTextHyperlink_Click(Object sender, RoutedEventArgs e)
        {
            imageCaptcha.Visibility = Visibility.Collapsed;
            textCaptcha.Visibility = Visibility.Visible;

            // Now re-check old errors and show or hide error text as needed.
            errorText.Visibility = (_textError) ? Visibility.Visible : Visibility.Hidden;

            textPuzzle.Visibility = Visibility.Hidden;
            textDownLoadSpinner.Visibility = Visibility.Visible;
            textDownLoadSpinner.StartAnimation();

            this.DownloadTextPuzzle( this.TextUrl );
        }

        private void DisplayNewPuzzleHyperlink_Click(Object sender, RoutedEventArgs e)
        {
            imageCaptcha.Visibility = Visibility.Visible;
            textCaptcha.Visibility = Visibility.Collapsed;

            // Now re-check old errors and show or hide error text as needed.
            errorText.Visibility = (_imageError) ? Visibility.Visible : Visibility.Hidden;

            imagePuzzle.Visibility = Visibility.Hidden;
            imageDownLoadSpinner.Visibility = Visibility.Visible;
            imageDownLoadSpinner.StartAnimation();

            // Uses the refresh URL to get a different puzzle, and always returns to image mode.
            this.DownloadImagePuzzle( this.ImageRefreshUrl );
        }

        private void RetryDownloadHyperlink_Click(Object sender, RoutedEventArgs e)
        {
            // Retry repeats the first URL of the current mode, not its refresh URL.
            bool image = imageCaptcha.Visibility == Visibility.Visible; // Are we in picture mode?
            if (image)
            {
                // Restart the picture download
                SwitchToImageHyperlink_Click(null, null);
            }
            else
            {
                // Restart the text download
                SwitchToTextHyperlink_Click(null, null);
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Bal.ReportUiReason(Constants.UIEventCaptchaCancel);
            _fsm.GoToNext(FSMEvent.Discover); // Go back to the very beginning.
        }

        private void Connect_Button_Click(object sender, RoutedEventArgs e)
        {
            bool image = imageCaptcha.Visibility == Visibility.Visible; // Are we in picture mode?

            // The answer and its type come from whichever mode is visible.
            CaptchaResponse response = new CaptchaResponse()
            {
                _cookie = this.Cookie,
                _answerValue = image ? imageAnswer.Text : textAnswer.Text,
                _answerType = image ? Constants.CaptchaTypeImage : Constants.CaptchaTypeText // Actually, text and audio are the same as far as dowload server is concerned.
            };

            // Set before GoToNext, so that a Captcha created during the transition already sees
            // the flag.
            Config.CaptchaJustAnswered = true;

            this._fsm.GoToNext(FSMEvent.GoOnline, response);
        }

        private void DownloadImagePuzzle( string url )
        {
            // Clear the source... a) to prevent staleness and b) to cause a redraw and update the aspect ratio of the container.
            imagePuzzle.Source = null;

            try
            {
                // First, try to download the image.
                Uri puzzleUri = new Uri( url );

                // Start a Bitmap fetch, then do work when it's over.
                BitmapImage result = new BitmapImage();
                // All three outcomes end in DownloadImagePuzzleDone. Both failures pass null,
                // which selects the local failure image.
                result.DownloadCompleted += (o, e) => this.DownloadImagePuzzleDone( result );
                result.DecodeFailed += (o, e) => this.DownloadImagePuzzleDone( null ); // No Bitmap because there was a failure.
                result.DownloadFailed += (o, e) => this.DownloadImagePuzzleDone( null );

                result.BeginInit();
                // Without caching, a refresh from the same URL fetches a new image instead of
                // reusing the old one.
                result.CacheOption = BitmapCacheOption.None;
                result.CreateOptions = BitmapCreateOptions.IgnoreImageCache; // A new puzzle each time, not the one seen before.
                result.UriSource = puzzleUri; // A web download pops to other thread and ends in DownloadCompleted or DownloadFailed.
                result.EndInit();
                // When IsDownloading is false after EndInit, none of the download events will be
                // raised, so completion is handled here.
                if (!result.IsDownloading)
                {
                    this.DownloadImagePuzzleDone( result ); // A local file is read at once, with no download events.
                }
            }
            catch ( Exception e )
            {
                Trace.TraceError("Captcha image loading exception: {0}", e);
                this.DownloadImagePuzzleDone( null ); // No Bitmap because there was a failure.
            }
        }

        private void DownloadImagePuzzleDone( BitmapImage bmi )
        {
            // The download completed, so kill the spinner
            imageDownLoadSpinner.Visibility = Visibility.Hidden;
            imageDownLoadSpinner.StopAnimation();

            if (bmi == null)
            {
                // There was a failure with the download, so set an error message    
                Bal.ReportUiReason(Constants.UIEventCaptchaImageFailure);
                _imageError = true;
                errorText.Visibility = Visibility.Visible;

                // ...and use a local failure image. The source of this bitmap must be there, unlike a download based bitmap.
                bmi = new BitmapImage();
                bmi.BeginInit();
                // A local resource that loads without the download events.
                bmi.UriSource = new Uri("/Resources/FailedDownloadIcon.png", UriKind.RelativeOrAbsolute);
                bmi.EndInit();
            }
            else
            {
                _imageError = false;
                errorText.Visibility = Visibility.Hidden;
            }

            // Now show the correct picture
            this.imagePuzzle.Source = bmi;
            this.imagePuzzle.Visibility = Visibility.Visible;
        }

        private void DownloadTextPuzzle( string url )
        {
            textPuzzle.Content = null;

            try
            {
                WebClient wc = new WebClient();
                // Start a Text fetch, then do work when it's over.
                wc.DownloadStringCompleted += (o, e) => this.DownloadTextPuzzleDone( (e.Error == null) ? (e.Result + " =") : null );
                wc.DownloadStringAsync( new Uri( url ) );
            }
            catch ( Exception e )
            {
                Trace.TraceError("Captcha text loading exception: {0}", e);
                this.DownloadTextPuzzleDone( null ); // No text because there was a failure.
            }
        }

        private void DownloadTextPuzzleDone( String puzzleString )
        {
            // The download completed, so kill the spinner
            textDownLoadSpinner.Visibility = Visibility.Hidden;
            textDownLoadSpinner.StopAnimation();

            if (puzzleString == null)
            {
                // There was a failure with the download, so set an error message    
                _textError = true;

                Bal.ReportUiReason( Constants.UIEventCaptchaTextFailure);

                errorText.Visibility = Visibility.Visible;
                // A failure message takes the puzzle's place, so the label never stays empty.
                puzzleString = CaldeRia.Properties.Resources.CaptchaFailedTextDownload;
            }
            else
            {
                _textError = false;
                errorText.Visibility = Visibility.Hidden;
            }

            // Now show the correct text
            this.textPuzzle.Content = puzzleString;
            this.textPuzzle.Visibility = Visibility.Visible;
        }
    }
}
