/*
 * Shows a WPF choice dialog with a message, an optional icon and one button per supplied label,
 * stacked in the grid's second column. The constructor stores the caption, makes the window its
 * own DataContext, loads the XAML and then builds the controls. All buttons share one click
 * handler, which copies the clicked label into Result, sets DialogResult to true and closes the
 * window, so a caller reads Result after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveLio.Dialogs
{
    /// <summary>
    /// Interaction logic for ShowOptionsDialog.xaml
    /// </summary>
    public partial class ShowOptionsDialog : Window
    {
        private string _result = "";
        private string _thisTitle = "";
        private Button[] _myButtons = null;

        public ShowOptionsDialog(string textLabel, string caption, string[] btnLabels, int defaultBtn, MessageBoxImage icon)
        {
            // ThisTitle raises no change notification, so the caption is stored before DataContext
            // and InitializeComponent, where any binding to it first reads the value.
            _thisTitle = caption; 
            this.DataContext = this;
            InitializeComponent();

            InitControls(textLabel, btnLabels, icon);
        }
        /// <summary>
        /// Holds the text of the clicked button and stays empty when the window is closed any other
        /// way.
        /// </summary>
        public string Result
        {
            get { return _result; }
        }

        public string ThisTitle
        {
            get { return _thisTitle; }
        }
        private void InitControls(string mainLabel, string[] buttonsText, MessageBoxImage icon)
        {
            int numOptions = buttonsText.Length;
            int width = 0;

            message.Text = mainLabel;

            pictureBox1.Visibility = Visibility.Visible;
            // Information, Warning, Error and Stop share values with Asterisk, Exclamation and
            // Hand in MessageBoxImage, so every named value reaches one of these cases.
            switch (icon)
            {
                case MessageBoxImage.Asterisk:
                    // info icon
                    pictureBox1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/BelveLio;component/Resources/info_32x32.png"));
                    break;
                case MessageBoxImage.Exclamation:
                    pictureBox1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/BelveLio;component/Resources/IMG_Exclamation_16x16.png"));
                    break;
                case MessageBoxImage.Question:
                    pictureBox1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/BelveLio;component/Resources/Help_32x32.png"));
                    break;
                case MessageBoxImage.Hand:
                    pictureBox1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/BelveLio;component/Resources/Hand_32x32.png"));
                    break;
                // Without an icon the message moves to column 0, spans both columns and is
                // centered, so the empty picture column leaves no gap.
                case MessageBoxImage.None:
                    pictureBox1.Visibility = Visibility.Hidden;
                    Grid.SetColumn(message, 0);
                    Grid.SetColumnSpan(message, 2);
                    message.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }

            // The grid defines six rows and row 0 holds the message, so at most five options fit.
            // With more, startRow is 0, the first button sits on the message row, and buttons past
            // the last row are placed on the last row.
            int startRow = System.Math.Max(0, 6 - numOptions);

            _myButtons = new Button[numOptions];
            for (int i = 0; i < numOptions; i++)
            {
                // create and initialize the buttons
                _myButtons[i] = new Button();
                _myButtons[i].Content = buttonsText[i];
                width = System.Math.Max(width, (int)MeasureString(buttonsText[i], _myButtons[i]).Width);
                _myButtons[i].Tag = i;
                // Buttons fill the bottom rows: with three options startRow is 3 and they land on
                // rows 3, 4 and 5.
                Grid.SetRow(_myButtons[i], startRow + i);
                Grid.SetColumn(_myButtons[i], 1);
                _myButtons[i].Height = 23;
                _myButtons[i].HorizontalAlignment = HorizontalAlignment.Left;
                _myButtons[i].Margin = new System.Windows.Thickness(20, 0, 0, 0);

                myGrid.Children.Add(_myButtons[i]);
                _myButtons[i].Click += new RoutedEventHandler(ShowOptionsDialog_Click);

            }
            // Runs after the loop because the widest label is known only then; a widest text of
            // 61.7 pixels truncates to 61, so every button becomes 81 wide.
            for (int i = 0; i < numOptions; i++) _myButtons[i].Width = width + 20;
        }
        /// <summary>
        /// Measures unwrapped text with the control's font family, style, weight, stretch and size
        /// in the current UI culture; the brush has no effect on the size.
        /// </summary>
        private Size MeasureString(string candidate, Control ctrl)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(ctrl.FontFamily, ctrl.FontStyle, ctrl.FontWeight, ctrl.FontStretch),
                ctrl.FontSize,
                System.Windows.Media.Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }


        private void ShowOptionsDialog_Click(object sender, RoutedEventArgs e)
        {
            // Content was set from a label string, so the cast returns the exact label that was
            // passed in.
            _result = (string)((Button)sender).Content;
            DialogResult = true;
            this.Close();
        }
    }
}
