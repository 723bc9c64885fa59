/*
 * A child dialog that asks whether a 3D image should be handled as a single MPO file or as two
 * separate left and right image files. In two-file mode, each side's button opens a file picker,
 * loads the chosen image into that side's preview and stores its path. UpdateControls runs after
 * every radio click and every load, so the preview grid and the OK button always follow the
 * current state. On OK the choice goes into m_nFormat and DialogResult closes the dialog; SetCheck
 * puts it back into MPO mode with empty previews.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO ;
using Microsoft.Win32 ;
using Xceed.Wpf.Toolkit ;

namespace PhotoCenter
{
    /// <summary>
    /// Interaction logic for Dialog3DFormat.xaml
    /// </summary>
    public partial class Dialog3DFormat : ChildWindow
    {
        /// <summary>
        /// Set when OK is pressed: 0 when MPO is checked, 1 otherwise. After a cancel it keeps its
        /// earlier value.
        /// </summary>
        public int m_nFormat = 0;
        /// <summary>
        /// Each path is assigned only after its image has fully decoded.
        /// </summary>
        public string
            m_theFileLeft,
            m_theFileRight;
        public Dialog3DFormat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With both preview sources null, switching to two-file mode hides OK until two new images
        /// are loaded.
        /// </summary>
        public void SetCheck()
        {
            RadioMPO.Focus ();
            RadioMPO.IsChecked = true;
            LayoutRoot.UpdateLayout();
            UpdateControls();
            ImageLeft.Source = null;
            ImageRight.Source = null;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Any radio state other than MPO checked maps to 1, the two-file format.
            m_nFormat = RadioMPO.IsChecked.Value ? 0 : 1;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        private void ButtonLeftImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.Multiselect = false;
                openFileDlg.Filter =
                "Bilddateien (*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff";
                // ShowDialog returns a nullable bool, and cancelling gives false, so nothing
                // changes.
                if (openFileDlg.ShowDialog().Value)
                {
                    // The path is stored only once the image has loaded, so after a failure path
                    // and preview both keep the previous image.
                    using (FileStream stream = new FileStream(
                        openFileDlg.FileName,
                        FileMode.Open,
                        FileAccess.Read))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad decodes the whole image inside EndInit, so the bitmap stays
                        // usable after the using block closes the stream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();

                        ImageLeft.Source = image;
                    }
                    m_theFileLeft = openFileDlg.FileName;
                    UpdateControls();
                }
            }
            catch (Exception ex)
            {
                // Failures to open or decode the file, such as an unreadable image, land here and
                // leave the earlier preview and path in place.
                System.Windows.MessageBox.Show(Application.Current.MainWindow,
                    "Ausnahme bei ButtonLeftImage_Click\n" + ex.Message);
            }
        }

        private void ButtonRightImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.Multiselect = false;
                openFileDlg.Filter =
                "Bilddateien (*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff";
                if (openFileDlg.ShowDialog().Value)
                {
                    // As on the left side, the path is stored only once the image has loaded.
                    using (FileStream stream = new FileStream(
                        openFileDlg.FileName,
                        FileMode.Open,
                        FileAccess.Read))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        // As on the left side, OnLoad lets the stream close without losing the
                        // bitmap.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();

                        ImageRight.Source = image;
                    }
                    m_theFileRight = openFileDlg.FileName;
                    UpdateControls();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow,
                    "Ausnahme bei ButtonRightImage_Click\n" + ex.Message);
            }

        }

        /// <summary>
        /// Radio clicks only refresh the controls; the format is not committed until OK.
        /// </summary>
        private void Radio2JPG_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void RadioMPO_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            // The preview grid is only needed in two-file mode, where the images are picked.
            GridPreview.Visibility =
                Radio2JPG.IsChecked.Value ?
                Visibility.Visible :
                Visibility.Collapsed;

            // MPO mode needs no images at this step, so OK is always shown as a step forward. In
            // two-file mode OK appears only once both previews hold an image; for example, with
            // the left image loaded and the right one still null, it stays collapsed.
            if (RadioMPO.IsChecked.Value)
            {
                OKButton.Content = "Weiter>>";
                OKButton.Visibility = Visibility.Visible;
            }
            else
            {
                OKButton.Content = "OK";
                OKButton.Visibility =
                    (ImageLeft.Source!=null && ImageRight.Source!=null) ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
        }
    }
}
