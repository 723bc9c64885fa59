/*
 * Runs the main window of a photo ordering program: it loads a price list, builds a basket of
 * order lines from image files, lets the user edit each line with a cropped preview, checks the
 * address data, and then sends the order files over SFTP or copies them into a local folder.
 * AddImage creates ImageData lines in m_ImageList, which the basket list shows through binding.
 * Selecting a basket line loads the editor and then calls SetAusschnittRects before SetVerschnitt,
 * and editor changes are written back to the line at m_nID. The flag m_bUpdateWarenkorb keeps the
 * editor handlers from running while controls are being filled. An order is collected by
 * GetOrderFiles on the UI thread and transferred by UploadOrder on a background task, which
 * updates the window only through the Dispatcher and stops when the volatile m_bCancelUpload flag
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Resources;
using Xceed.Wpf.Toolkit;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media.Effects;

namespace PhotoCenter
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ItemsSource of ListWarenkorb, so adding or clearing lines updates the basket at once;
        /// GetOrderFiles also serializes the whole collection into the order's XML file.
        /// </summary>
        public ObservableCollection<ImageData> m_ImageList = new ObservableCollection<ImageData>();   // die Auftragszeilen
        /// <summary>
        /// Index into m_ImageList, set only by ListWarenkorb_SelectionChanged and read by
        /// SetVerschnitt, SetAusschnittRects and EditorWarenkorb_Changed; it is not reset when the
        /// list is cleared, so those readers rely on m_bUpdateWarenkorb being false until a line is
        /// selected again.
        /// </summary>
        private int m_nID = 0;                                  // die im Warenkorb gewählte Zeile
        /// <summary>
        /// Set true when an upload starts and false by CancelOrder and at the end of UploadOrder.
        /// </summary>
        private bool m_bUploadRunning = false;
        /// <summary>
        /// Set by CancelOrder on the UI thread and reset to false at the start of each order;
        /// UploadOrder checks it before and after each file and while waiting for a transfer.
        /// </summary>
        private volatile bool m_bCancelUpload = false;          // wird vom Upload-Thread gelesen
        /// <summary>
        /// False while ListWarenkorb_SelectionChanged fills the editor: the editor combos'
        /// SelectionChanged bubbles up to MainTabControl while the basket tab stays selected, and
        /// this flag keeps that handler from rerunning UpdatePriceOverview for each of them.
        /// </summary>
        private bool m_bHandleSelectionChangedWarenkorb = true;
        /// <summary>
        /// Set whenever the basket tab's branch runs; TabItem_Order_GotFocus runs CheckOrderData
        /// only once per such change and then clears it.
        /// </summary>
        private bool m_bMainTabControl_Item_Changed = false;
        /// <summary>
        /// Toggled by ButtonTabItem_More_Click; true means the extra tabs are visible.
        /// </summary>
        private bool m_bTabItemsShowAll = false;
        // Stays false until a basket line is selected: the sliders' ValueChanged fires while the
        // XAML loads, and SetVerschnitt reads m_ImageList[m_nID].
        private bool m_bUpdateWarenkorb = false;
        private string m_strUploadTarget = "";
        private string m_strOrderID = "";

        /// <summary>
        /// One entry per line of Preise.txt, in file order; its formats fill both format combos,
        /// and UpdatePriceOverview finds a line's price by matching that format string.
        /// </summary>
        private List<MyPrice> m_PriceList = new List<MyPrice>();
        /// <summary>
        /// DataContext of PanelAnschrift, so the address text boxes write into this object; it is
        /// kept across new orders.
        /// </summary>
        private Customer m_Customer = new Customer("", "", "");
        /// <summary>
        /// One dialog instance, shown without blocking; its choice is read in
        /// Dialog3DFormat_Closed.
        /// </summary>
        private Dialog3DFormat m_Dialog3DFormat = new Dialog3DFormat();
        // PLZ properties of Customer for the countries of ComboCountry, in its order
        private static readonly string[] m_strPLZCountry = { "", "_AUT", "_SWE", "_NLD" };

        /// <summary>
        /// Builds the window and fills its lists; a missing or unreadable Preise.txt makes
        /// File.ReadAllLines throw here, before the window exists.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Preisliste: eine Zeile "Format:Preis" je Format
            foreach (string strLine in File.ReadAllLines(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Preise.txt")))
            {
                // Each line is handed to SetPrice as it stands; the format and price come back
                // through GetFormat and GetPrice.
                MyPrice price = new MyPrice();
                price.SetPrice(strLine);
                m_PriceList.Add(price);
            }
            // Both combos get separate lists of the same format strings, so a line's Size can be
            // matched by string value in either combo.
            ComboFormat.ItemsSource = m_PriceList.Select(price => price.GetFormat()).ToList();
            ComboFormatWarenkorb.ItemsSource = m_PriceList.Select(price => price.GetFormat()).ToList();
            // Selecting the first format means AddImage always finds a format to copy into a new
            // line.
            ComboFormat.SelectedIndex = 0;

            ListWarenkorb.ItemsSource = m_ImageList;
            // Set before ComboCountry's index so that the PLZ bindings made by
            // ComboCountry_SelectionChanged resolve against m_Customer.
            PanelAnschrift.DataContext = m_Customer;
            ComboCountry.SelectedIndex = 0;
            // Subscribed once here; every later close of the 3D dialog goes through
            // Dialog3DFormat_Closed.
            m_Dialog3DFormat.Closed += Dialog3DFormat_Closed;
            // Binds the blur storyboard to GridImpressum once, so MainTabControl_SelectionChanged
            // only needs to start it.
            Storyboard.SetTarget((Storyboard)FindResource("Story_BlurEffektImpressum"), GridImpressum);

            // Server and port come from appSettings into editable text boxes;
            // ButtonBestellen_Click reads the boxes, while user, password and folder are read
            // straight from the configuration.
            TextServer.Text = ConfigurationManager.AppSettings["SftpHost"];
            TextPort.Text = ConfigurationManager.AppSettings["SftpPort"];
            TextVersionInfo.Text = "PhotoCenter " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        // Upload abbrechen...
        private void CancelOrder()
        {
            // Called by the cancel button and, through the Dispatcher, by UploadOrder when a
            // transfer fails. It only sets the flag, so the upload thread stops at its next check:
            // within 100 ms during a transfer, or before the next file.
            m_bUploadRunning = false;
            m_bCancelUpload = true;
            UploadInfoFile.Text = "Übertragung abgebrochen";

            // The progress area is hidden at once, even though the background thread may still be
            // finishing its current wait.
            this.Grid_UploadInfo.Visibility = Visibility.Hidden;    // Anzeige Balken...
            ButtonBestellenAbbrechen.Visibility = Visibility.Hidden;

            this.ButtonBestellen.Visibility = Visibility.Hidden;
            this.ButtonOrderSaveLocal.Visibility = Visibility.Hidden;
            // The order buttons stay hidden, so only a new order or a fresh CheckOrderData run
            // brings them back.
            this.ButtonNeueBestellung.Visibility = Visibility.Visible;

            this.ExpanderUploadOptions.Visibility = Visibility.Visible; // Upload-Optionen wieder einblenden

            // Re-enables the same tabs that SetTabsEnabled(false) disabled when the order started.
            TabItem_Auswahl.IsEnabled = TabItem_Anschrift.IsEnabled = true;
            TabItem_More.IsEnabled = TabItem_Help.IsEnabled = TabWiderruf.IsEnabled = TabAGB.IsEnabled = TabDatenschutz.IsEnabled = TabKontakt.IsEnabled = TabImpressum.IsEnabled = true;
            TabItem_Order.IsEnabled = TabItem_Warenkorb.IsEnabled = true;
        }

        /// <summary>
        /// SelectionChanged is a routed event, so it also arrives here from combos and the list
        /// inside the tabs; index 2 then stays selected and the basket branch runs again. Indices 2
        /// and 9 follow the tab order in the XAML.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {           
            if (MainTabControl.SelectedIndex.Equals(2))
            {
                // Warenkorb...
                PanelWarenkorb.Visibility = m_ImageList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                // The empty-basket hint is visible exactly when the basket panel is collapsed,
                // that is when m_ImageList has no lines.
                InfoWarenkorbLeer.Visibility = PanelWarenkorb.Visibility.Equals(Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;

                PanelAGB.Visibility = Visibility.Visible;
                m_bMainTabControl_Item_Changed = true;
                
                // Skipped while a basket line is loading into the editor; the price texts are
                // refreshed again by EditorWarenkorb_Changed and GetOrderFiles.
                if (m_bHandleSelectionChangedWarenkorb) UpdatePriceOverview();          // Preisübersicht
            }
            else if (MainTabControl.SelectedIndex.Equals(9))   // Impressum => Rahmen
            {
                Storyboard sb = (Storyboard)TryFindResource("Story_BlurEffektImpressum");
                // The storyboard was bound to GridImpressum in the constructor and is restarted on
                // each visit to that tab.
                sb.Begin();
            }
        }

        /// <summary>
        /// GotFocus also bubbles up from controls inside the order tab, so the flag limits
        /// CheckOrderData to the first focus after the basket tab was selected.
        /// </summary>
        private void TabItem_Order_GotFocus(object sender, RoutedEventArgs e)
        {
            if (m_bMainTabControl_Item_Changed)
            {
                m_bMainTabControl_Item_Changed = false;
                CheckOrderData();
            }
        }

        private void TabWiderruf_GotFocus(object sender, RoutedEventArgs e)
        {
            // Every time the tab gets focus, its text is scrolled back to the start.
            ScrollViewer_TabWiderruf.ScrollToTop();
        }

        private void Hyperlink_MailTo_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's absolute URI to Process.Start; setting Handled stops the
            // Hyperlink's own navigation inside the window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Hyperlink_WWWTo_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Same handling as the mail link, for web links.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void AddUploadInfo(string strText, int nColor = 0)
        {
            // Appends one colored line to the upload log; it touches controls, so UploadOrder
            // calls it only through Dispatcher.Invoke.
            this.ViewerUploadInfo.Visibility = Visibility.Visible;

            TextBlock newinfo = new TextBlock();
            newinfo.Text = strText;
            
            Color color = Colors.Black;     // heisst eigentlich "normal => noch weiß"
            // 0 gives white, 1 green and 2 red; any other value keeps black. Color is a struct, so
            // the case 1 edit changes only the local copy: opaque black (0,0,0) becomes (0,255,0),
            // and Colors.Black itself is not altered.
            switch(nColor) 
            {
                case 0: color = Colors.White;   break;   // weiß
                case 1: color.G = 255;           break;   // grün
                case 2: color.R = 255;           break;   // rot
            }
            newinfo.Foreground = new SolidColorBrush(color);

            PanelUploadInfo.Children.Add(newinfo);

            // Scrolls so the newest line is visible, then runs layout at once for the new line.
            ViewerUploadInfo.ScrollToBottom();
            ViewerUploadInfo.UpdateLayout();            
        }

        private string GetLoggingText()
        {
            // Returns a header (order ID, version text, target) followed by every log line, each
            // ending in CRLF; on an exception it shows a message and returns the text collected up
            // to that point.
            string strLog = "";
            try
            {
                strLog = "Auftrag " + m_strOrderID + "\r\n";
                strLog = strLog + TextVersionInfo.Text + "\r\n";
                strLog = strLog + "Server: " + m_strUploadTarget + "\r\n";
                strLog = strLog + "***\r\n";
                // The cast expects every child to be a TextBlock, which holds as long as
                // AddUploadInfo is the only code that adds children.
                foreach(TextBlock newinfo in PanelUploadInfo.Children)
                {
                    strLog = strLog + newinfo.Text + "\r\n";
                }
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "Ausnahme in GetLoggingText:\n" + ex.Message);
            }
            return strLog;
        }
        
        private void ButtonCopyUploadInfo2Clipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can throw when another process holds the clipboard, and that
                // case ends in the message below.
                System.Windows.Clipboard.SetText(GetLoggingText());
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "Ausnahme in ButtonCopyUploadInfo2Clipboard_Click:\n" + ex.Message);
            }
        }

        // Umlaute im Namen ersetzen
        private string UmlauteErsetzen(string str)
        {
            // Turns a name into one usable for files and folders in two steps: the listed
            // characters are mapped first, then the regular expression replaces every character
            // still outside the allowed set. The mapping has to come first, or "ü" would become
            // "_" instead of "ue". Example: "Müller & Söhne (2).jpg" becomes "Mueller _und_ Soehne
            // _2_.jpg".
            str = str.Replace("ä", "ae");
            str = str.Replace("ö", "oe");
            str = str.Replace("ü", "ue");
            str = str.Replace("Ä", "Ae");
            str = str.Replace("Ö", "Oe");
            str = str.Replace("Ü", "Ue");
            str = str.Replace("ß", "ss");
            str = str.Replace("é", "e");
            str = str.Replace("ó", "o");
            str = str.Replace("å", "a");
            str = str.Replace("Ã", "A");
            str = str.Replace("Â", "A");
            str = str.Replace("ñ", "n");
            str = str.Replace("¢", "c");
            str = str.Replace("€", "E");
            str = str.Replace("%", "_");
            str = str.Replace("#", "_");
            // "&" becomes "_und_" rather than a single "_", and the accent and quote marks below
            // are removed rather than replaced.
            str = str.Replace("&", "_und_");
            str = str.Replace("@", "at");
            str = str.Replace("±", "_");
            str = str.Replace("´", "");
            str = str.Replace("“", "");
            str = str.Replace("”", "");
            str = str.Replace("²", "2");
            str = str.Replace("³", "3");
            str = str.Replace("¬", "_");
            str = str.Replace("®", "_");
            str = str.Replace("œ", "_");
            str = str.Replace("•", "_");
            str = str.Replace("ƒ", "f");
            str = str.Replace("Ÿ", "Y");
            str = str.Replace("‘", "_");
            str = str.Replace("°", "_");
            str = str.Replace("º", "_");
            str = str.Replace("(", "_");
            str = str.Replace(")", "_");
            str = str.Replace("¡", "i");
            str = str.Replace("‚", "_");
            str = str.Replace("–", "_");

            // Letters, digits, space, "-", "_" and "." pass unchanged. Everything else becomes "_".
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9 \\-_.]");
            // The pattern keeps "." so file extensions survive, and escapes "-" so it is taken as
            // a literal.
            str = rgx.Replace(str, "_");
            
            return str;
        }

        private void SliderImageSectionH_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Both sliders lead to the same full recompute; the guard also skips it while
            // ListWarenkorb_SelectionChanged sets the slider values from the line.
            if (!m_bUpdateWarenkorb) return;            

            SetVerschnitt();
        }

        private void SliderImageSectionV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same guard and recompute as the horizontal slider.
            if (!m_bUpdateWarenkorb) return;            

            SetVerschnitt();
        }

        private void SetVerschnitt()
        {
            // Recomputes the crop for line m_nID. It compares the print's aspect with the image's,
            // shows the one slider that applies, moves RectAusschnitt inside RectVerschnitt,
            // stores both slider values in SectionPosition, and then decodes the file again, crops
            // it the same way and fills RectPrintPreview. It expects SetAusschnittRects to have
            // sized both rectangles first. Any exception is shown as a message and does not
            // propagate.
            try
            {
                // SizeExact holds the longer side first (see SetFormat), so width and height here
                // are the print's long and short sides in millimetres.
                double width = Math.Max(m_ImageList[m_nID].SizeExact.Width, m_ImageList[m_nID].SizeExact.Height);
                double height = Math.Min(m_ImageList[m_nID].SizeExact.Width, m_ImageList[m_nID].SizeExact.Height);
                if (m_ImageList[m_nID].Border)
                {
                    // A border takes 8 off each side length, so a 10x15 line with border is
                    // treated as 142 by 92.
                    width -= 8;
                    height -= 8;
                }
                double ratio = m_ImageList[m_nID].RatioExact;  // das ideale Seitenverhältnis für das Produkt

                // Print aspect, long side over short side, so it is always at least 1, as
                // RatioExact is. Example: 150 by 100 gives 1.5, and with border 142/92 gives about
                // 1.543.
                double scale = width / height;              // das momentane Seitenverhältnis 
                double diffx = 0;            // der Abstand, resultierend aus dem Abstand des Slider
                double diffy = 0;
                // Orientation comes from the image's pixel size; a square image counts as
                // landscape.
                bool landscape = m_ImageList[m_nID].ImageSize.Width >= m_ImageList[m_nID].ImageSize.Height;
                if (m_ImageList[m_nID].IsCroppingPossible)
                {
                    if (landscape)
                    {
                        // For a landscape image, a print more elongated than the image (scale
                        // above ratio) is cut at top and bottom, so only the vertical slider is
                        // shown.
                        if (scale > ratio)
                        {
                            SliderImageSectionH.Visibility = System.Windows.Visibility.Hidden;
                            SliderImageSectionV.Visibility = System.Windows.Visibility.Visible;
                            m_ImageList[m_nID].IsVerschnittH = false;
                            m_ImageList[m_nID].IsVerschnittV = true;
                            double offset = (RectVerschnitt.Height - RectAusschnitt.Height) / 2;
                            double fuer_hoehe_aufstocken = RectVerschnitt.Height / ratio;
                            double diffOffset = (fuer_hoehe_aufstocken - RectAusschnitt.Height) / 2;
                            // A slider value v moves the rectangle by v/10 of diffOffset; the
                            // subtraction below means a positive value moves it up.
                            double diff = diffOffset * SliderImageSectionV.Value / 10;
                            diffy = offset - diff;
                            Canvas.SetTop(RectAusschnitt, diffy);
                        }
                        else
                        {
                            SliderImageSectionH.Visibility = System.Windows.Visibility.Visible;
                            SliderImageSectionV.Visibility = System.Windows.Visibility.Hidden;
                            m_ImageList[m_nID].IsVerschnittH = true;
                            m_ImageList[m_nID].IsVerschnittV = false;
                            // Example: a 4000 by 2000 image (ratio 2) and a 150 by 100 print
                            // (scale 1.5) give a 240 by 120 RectVerschnitt and a 180 by 120
                            // RectAusschnitt, so offset is 30; a value of -10 puts the left edge
                            // at 0, 0 keeps it at 30 and 10 puts it at 60.
                            double offset = (RectVerschnitt.Width - RectAusschnitt.Width) / 2;
                            double diff = offset * SliderImageSectionH.Value / 10;
                            diffx = offset + diff;
                            Canvas.SetLeft(RectAusschnitt, diffx);

                            diffy = (RectVerschnitt.Height - RectAusschnitt.Height) / 2;
                        }
                    }
                    else
                    {
                        // For a portrait image the comparison uses >=, so equal aspects select the
                        // horizontal slider here, while in the landscape branch they select the
                        // horizontal slider through the else.
                        if (scale >= ratio)
                        {
                            SliderImageSectionH.Visibility = System.Windows.Visibility.Visible;
                            SliderImageSectionV.Visibility = System.Windows.Visibility.Hidden;
                            m_ImageList[m_nID].IsVerschnittH = true;
                            m_ImageList[m_nID].IsVerschnittV = false;
                            double offset = (RectVerschnitt.Width - RectAusschnitt.Width) / 2;
                            double fuer_breite_aufstocken = RectVerschnitt.Height / ratio;
                            double diffOffset = (fuer_breite_aufstocken - RectAusschnitt.Width) / 2;
                            double diff = diffOffset * SliderImageSectionH.Value / 10;
                            diffx = offset + diff;
                            Canvas.SetLeft(RectAusschnitt, diffx);
                        }
                        else
                        {
                            SliderImageSectionH.Visibility = System.Windows.Visibility.Hidden;
                            SliderImageSectionV.Visibility = System.Windows.Visibility.Visible;
                            m_ImageList[m_nID].IsVerschnittH = false;
                            m_ImageList[m_nID].IsVerschnittV = true;
                            double offset = (RectVerschnitt.Height - RectAusschnitt.Height) / 2;
                            // As in the landscape branch, a positive vertical value moves the
                            // rectangle up: 10 gives top 0, -10 gives top 2*offset.
                            double diff = offset * SliderImageSectionV.Value / 10;
                            diffy = offset - diff;
                            Canvas.SetTop(RectAusschnitt, diffy);
                            
                            diffx = (RectVerschnitt.Width - RectAusschnitt.Width) / 2;
                        }
                    }
                    // Both values are stored although only one slider is shown; the hidden slider
                    // keeps whatever value it had.
                    m_ImageList[m_nID].SectionPosition = new System.Windows.Point(SliderImageSectionH.Value, SliderImageSectionV.Value);
                }
                else
                {
                    // Without a possible crop only the flags are cleared; SectionPosition keeps
                    // its last values and still steers the crop below.
                    m_ImageList[m_nID].IsVerschnittH = false;
                    m_ImageList[m_nID].IsVerschnittV = false;
                }
                // The file is opened again on each call; decoding to 400 pixels wide keeps the
                // preview small, and OnLoad finishes decoding inside EndInit, before the using
                // block closes the stream.
                using (FileStream stream = new FileStream(m_ImageList[m_nID].FileFullname, FileMode.Open, FileAccess.Read))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.DecodePixelWidth = 400;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();

                    // Without a slider offset the whole decoded bitmap is used.
                    Int32Rect cropRect = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);

                    // X is tested first, so any nonzero horizontal value chooses a horizontal crop
                    // even when Y is also nonzero. Example: a 400 by 200 decode with scale 1.5
                    // gives a crop width of 300 and lastCroppedX 50; X = 5 gives posX 15 and
                    // currentX 50*15/10 = 75, so the crop is 300 by 200 starting at x 75.
                    if (!m_ImageList[m_nID].SectionPosition.X.Equals(0))
                    {
                        var croppedPixelHeight = 0;
                        if (landscape)
                            croppedPixelHeight = Convert.ToInt32(bitmap.PixelHeight * scale);
                        else
                            croppedPixelHeight = Convert.ToInt32(bitmap.PixelHeight / scale);
                        int lastCroppedX = (bitmap.PixelWidth - croppedPixelHeight) / 2;
                        // Maps X from -10..10 onto 0..20, so -10 crops at the left edge and 10 at
                        // 2*lastCroppedX, the right edge; the multiplication happens before the
                        // integer division by 10.
                        int posX = Math.Abs(10 + Convert.ToInt32(m_ImageList[m_nID].SectionPosition.X));
                        int currentX = lastCroppedX * posX / 10;
                        cropRect.Width = croppedPixelHeight;
                        cropRect.X = currentX;
                    }
                    else if (!m_ImageList[m_nID].SectionPosition.Y.Equals(0))
                    {
                        var croppedPixelWidth = 0;
                        if (landscape)
                            croppedPixelWidth = Convert.ToInt32(bitmap.PixelWidth / scale);
                        else
                            croppedPixelWidth = Convert.ToInt32(bitmap.PixelWidth * scale);
                        int lastCroppedY = (bitmap.PixelHeight - croppedPixelWidth) / 2;
                        // 10 - Y gives the reverse direction, so Y = 10 crops at the top, which
                        // matches the canvas rectangle moving up for positive values.
                        int posY = Math.Abs(10 - Convert.ToInt32(m_ImageList[m_nID].SectionPosition.Y));
                        int currentY = lastCroppedY * posY / 10;
                        cropRect.Height = croppedPixelWidth;
                        cropRect.Y = currentY;
                    }

                    // When the horizontal and vertical DPI differ, the bitmap is first rebuilt at
                    // 96 DPI in both directions; on that path grey is applied but sepia is not.
                    if (bitmap.DpiX.Equals(bitmap.DpiY))
                    {
                        var croppedBitmap = new CroppedBitmap(bitmap, cropRect);

                        ImageBrush bsNew = new ImageBrush();
                        // The brush fills RectPrintPreview, which SetAusschnittRects sized like
                        // RectAusschnitt, so UniformToFill fills the print shape.
                        RenderOptions.SetBitmapScalingMode(bsNew, BitmapScalingMode.LowQuality);
                        bsNew.Stretch = Stretch.UniformToFill;

                        // Grey is checked first, so when both grey and sepia are set only grey is
                        // shown.
                        if (m_ImageList[m_nID].GreyScale)
                        {
                            var gray_bitmap = new FormatConvertedBitmap();
                            gray_bitmap.BeginInit();
                            gray_bitmap.Source = croppedBitmap;
                            gray_bitmap.DestinationFormat = PixelFormats.Gray8;
                            gray_bitmap.EndInit();
                            bsNew.ImageSource = gray_bitmap;
                        }
                        else
                        {
                            if (m_ImageList[m_nID].Sepia)
                            {
                                // Sepia goes through System.Drawing: the WPF crop is written as
                                // PNG into memory, loaded as a GDI+ image, drawn through a color
                                // matrix onto a 24-bit bitmap, and decoded back into a
                                // BitmapImage.
                                using (System.IO.MemoryStream memStr = new System.IO.MemoryStream())
                                {
                                    var encoder = new PngBitmapEncoder();
                                    encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
                                    encoder.Save(memStr);
                                    memStr.Position = 0;

                                    System.Drawing.Image image = System.Drawing.Image.FromStream(memStr);

                                    // GDI+ multiplies the row vector (R,G,B,A,1) by this matrix,
                                    // so each column gives one output channel, for example new R =
                                    // 0.393R + 0.769G + 0.189B. White (1,1,1) gives 1.351, 1.203
                                    // and 0.937, and the first two are clipped to 1.
                                    float[][] sepiaMatrixRows =
                                    {
                                new float[]{0.393f, 0.349f, 0.272f, 0, 0},
                                new float[]{0.769f, 0.686f, 0.534f, 0, 0},
                                new float[]{0.189f, 0.168f, 0.131f, 0, 0},
                                new float[]{0, 0, 0, 1, 0},
                                new float[]{0, 0, 0, 0, 1}
                            };
                                    System.Drawing.Imaging.ColorMatrix clrMatrix = new System.Drawing.Imaging.ColorMatrix(sepiaMatrixRows);
                                    System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
                                    imgAttributes.SetColorMatrix(clrMatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);

                                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                    bmp.SetResolution(300, 300);

                                    System.Drawing.Graphics GrPhoto = System.Drawing.Graphics.FromImage(bmp);
                                    GrPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                                    System.Drawing.Rectangle rectangleImage = new System.Drawing.Rectangle(0, 0, image.Width, image.Height);
                                    GrPhoto.DrawImage(image, rectangleImage, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, imgAttributes);

                                    using (System.IO.MemoryStream memStrBMP = new System.IO.MemoryStream())
                                    {
                                        bmp.Save(memStrBMP, System.Drawing.Imaging.ImageFormat.Png);
                                        memStrBMP.Position = 0;

                                        BitmapImage sepiaImage = new BitmapImage();
                                        sepiaImage.BeginInit();
                                        // OnLoad decodes inside EndInit, so the result stays
                                        // usable after memStrBMP is disposed at the end of this
                                        // block.
                                        sepiaImage.DecodePixelWidth = 240;
                                        sepiaImage.CacheOption = BitmapCacheOption.OnLoad;
                                        sepiaImage.StreamSource = memStrBMP;
                                        sepiaImage.EndInit();
                                        bsNew.ImageSource = sepiaImage;
                                    }
                                    // The GDI+ objects are disposed by hand once the sepia image
                                    // has been decoded.
                                    image.Dispose();
                                    bmp.Dispose();
                                    GrPhoto.Dispose();
                                    imgAttributes.Dispose();
                                }
                            }
                            else
                                bsNew.ImageSource = croppedBitmap;
                        }
                        RectPrintPreview.Fill = bsNew;
                    }
                    else
                    {
                        BitmapSource normalizedImage = ConvertBitmapTo96DPI(bitmap);
                        var croppedBitmap = new CroppedBitmap(normalizedImage, cropRect);

                        ImageBrush bsNew = new ImageBrush();
                        RenderOptions.SetBitmapScalingMode(bsNew, BitmapScalingMode.LowQuality);
                        bsNew.Stretch = Stretch.UniformToFill;

                        if (m_ImageList[m_nID].GreyScale)
                        {
                            var gray_bitmap = new FormatConvertedBitmap();
                            gray_bitmap.BeginInit();
                            gray_bitmap.Source = croppedBitmap;
                            gray_bitmap.DestinationFormat = PixelFormats.Gray8;
                            gray_bitmap.EndInit();
                            bsNew.ImageSource = gray_bitmap;
                        }
                        else
                        {
                            bsNew.ImageSource = croppedBitmap;
                        }
                        RectPrintPreview.Fill = bsNew;
                    }
                }              
            }
            catch (Exception ex)
            {
                // The message adds the stored slider values and the file name, to help find the
                // failing line.
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "Ausnahme in SetVerschnitt:\n " + ex.Message + "\nPosX: " + m_ImageList[m_nID].SectionPosition.X.ToString() + "\nPosY: " + m_ImageList[m_nID].SectionPosition.Y.ToString() + "\nDatei: " + m_ImageList[m_nID].Filename);
            }

            
        }

        /// <summary>
        ///     normalize a bitmap image to 96 DPI
        /// </summary>
        /// <param name="bitmapImage">the source image</param>
        /// <returns>the normalized image</returns>
        public static BitmapSource ConvertBitmapTo96DPI(BitmapImage bitmapImage)
        {
            // Copies the pixels into an array and builds a new BitmapSource with the same pixel
            // size and format, changing only the DPI to 96 in both directions.
            const double TargetDPI = 96d;
            var width = bitmapImage.PixelWidth;
            var height = bitmapImage.PixelHeight;
            var stride = width * bitmapImage.Format.BitsPerPixel;
            var pixelData = new byte[stride * height];
            bitmapImage.CopyPixels(pixelData, stride, 0);

            return BitmapSource.Create(width, height, TargetDPI, TargetDPI, bitmapImage.Format, null, pixelData, stride);
        }

        private void ButtonTabItem_More_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips between showing and hiding the six extra tabs and updates the
            // button's tooltip to match.
            m_bTabItemsShowAll = !m_bTabItemsShowAll;

            TabItem_Help.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;
            TabWiderruf.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;
            TabAGB.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;
            TabDatenschutz.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;
            TabKontakt.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;
            TabImpressum.Visibility = m_bTabItemsShowAll ? Visibility.Visible : Visibility.Collapsed;

            TextTooltipButtonTabItem_More.Text = m_bTabItemsShowAll ? "Zusatzmenü verbergen" : "weitere Menüpunkte anzeigen";

            // wenn "weniger" angezeigt ist und das ausgeblendet wird, denn auf den ersten Reiter setzen...
            if (!m_bTabItemsShowAll && this.MainTabControl.SelectedIndex > 3) this.MainTabControl.SelectedIndex = 0;
        }


        private string AddNulls(int nNr)
        {
            // Pads with zeros to four digits: 7 gives "0007", 42 gives "0042", 123 gives "0123";
            // 1234 or more is left as it is.
            string str = nNr.ToString();
            if (nNr < 10) str = "0" + str;
            if (nNr < 100) str = "0" + str;
            if (nNr < 1000) str = "0" + str;

            return str;
        }

        private void ButtonAddImages_Click(object sender, RoutedEventArgs e)
        {
            // Several files can be chosen; each becomes its own order line without a right image
            // and without the 3D flag. ShowDialog returns false when the dialog is cancelled.
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Multiselect = true;
            openFileDlg.Filter =
            "Bilddateien (*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff";
            if (openFileDlg.ShowDialog().Value)
            {
                foreach (string strFile in openFileDlg.FileNames) AddImage(strFile, null, false);
            }
        }

        private void ButtonAdd3DImage_Click(object sender, RoutedEventArgs e)
        {
            // SetCheck runs before every showing; the dialog is shown without blocking, so its
            // result is handled in Dialog3DFormat_Closed.
            m_Dialog3DFormat.SetCheck();
            m_Dialog3DFormat.Show();
        }

        private void Dialog3DFormat_Closed(object sender, EventArgs e)
        {
            // Only a dialog closed with DialogResult true adds anything.
            if (m_Dialog3DFormat.DialogResult != true) return;

            if (m_Dialog3DFormat.m_nFormat == 0)
            {
                // MPO: eine Datei mit beiden Bildern
                OpenFileDialog openFileDlg = new OpenFileDialog();
                // Format 0 adds one MPO file as a 3D line; any other format adds the left and
                // right files that the dialog holds.
                openFileDlg.Filter = "MPO-Dateien (*.mpo)|*.mpo";
                if (openFileDlg.ShowDialog().Value) AddImage(openFileDlg.FileName, null, true);
            }
            else AddImage(m_Dialog3DFormat.m_theFileLeft, m_Dialog3DFormat.m_theFileRight, true);
        }

        // Neue Auftragszeile mit dem Format und Papier der Bildauswahl
        private void AddImage(string strFile, string strFileRight, bool bPrint3D)
        {
            // New lines take their ID from the current count, so IDs follow list positions: lines
            // are only added here and removed all at once by Clear. Any failure, such as an
            // unreadable image or a format text SetFormat cannot parse, shows a message and adds
            // nothing.
            try
            {
                ImageData image = new ImageData();
                image.ID = m_ImageList.Count;
                image.Filename = System.IO.Path.GetFileName(strFile);
                image.FileFullname = strFile;
                image.FileFullnameRight = strFileRight;
                image.Print3D = bPrint3D;
                image.Count = 1;
                image.Size = (string)ComboFormat.SelectedItem;
                image.Paper = (string)ComboPaper.SelectedItem;
                using (FileStream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read))
                {
                    // With DelayCreation only the header of the first frame is needed to read the
                    // pixel size; for an MPO file this is the first of its images.
                    BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                    image.ImageSize = new Size(frame.PixelWidth, frame.PixelHeight);

                    // OnLoad decodes the thumbnail inside EndInit, so the file is not kept locked.
                    stream.Position = 0;
                    var preview = new BitmapImage();
                    preview.BeginInit();
                    preview.DecodePixelWidth = 120;
                    preview.CacheOption = BitmapCacheOption.OnLoad;
                    preview.StreamSource = stream;
                    preview.EndInit();
                    image.PreviewImage = preview;
                }
                // Long side over short side, so orientation does not matter: 4000 by 3000 and 3000
                // by 4000 both give 1.333.
                image.RatioExact = Math.Max(image.ImageSize.Width, image.ImageSize.Height) / Math.Min(image.ImageSize.Width, image.ImageSize.Height);
                // SetFormat needs RatioExact already set, because it compares it with the print
                // aspect.
                SetFormat(image);
                m_ImageList.Add(image);
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "Ausnahme in AddImage:\n" + ex.Message + "\nDatei: " + strFile);
            }
        }

        // Format "10x15" (cm) => SizeExact 150 x 100 (mm), die längere Seite zuerst
        private void SetFormat(ImageData image)
        {
            // Splits on "x" and parses with the invariant culture, so "9x13" gives 130 by 90 mm
            // and decimals must use a point; text without an "x" or with a bad number throws. The
            // exact double comparison means a 3000 by 2000 image and a 10x15 print (both 1.5)
            // allow no crop, and the border does not enter this test.
            double[] cm = image.Size.Split('x').Select(strSide => double.Parse(strSide, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            image.SizeExact = new Size(Math.Max(cm[0], cm[1]) * 10, Math.Min(cm[0], cm[1]) * 10);
            image.IsCroppingPossible = image.RatioExact != image.SizeExact.Width / image.SizeExact.Height;
        }

        private void UpdatePriceOverview()
        {
            // Recomputes every line's unit price, line total and price texts, then the sum. First
            // throws when a line's Size is missing from the price list; lines only get sizes from
            // the format combos, which come from that list.
            decimal dSumme = 0;
            foreach (ImageData image in m_ImageList)
            {
                decimal dPrice = m_PriceList.First(price => price.GetFormat() == image.Size).GetPrice();
                image.strPrice_einzel = dPrice.ToString("0.00") + " €";
                // decimal keeps cent values exact: a count of 3 at 0.29 gives 0.87. The "0.00"
                // texts use the current culture's decimal separator.
                image.Price = image.Count * dPrice;
                image.strPrice = image.Price.ToString("0.00") + " €";
                dSumme += image.Price;
            }
            TextSumme.Text = "Summe: " + dSumme.ToString("0.00") + " €";
        }

        private void ListWarenkorb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, for example when the list is
            // emptied, and then the editor is left as it is.
            if (ListWarenkorb.SelectedIndex < 0) return;

            // Den Editor laden, ohne dass seine Handler oder die Preisübersicht laufen
            m_bUpdateWarenkorb = false;
            // With both flags false, setting the editor controls below neither writes half-loaded
            // values back into the line nor recalculates prices.
            m_bHandleSelectionChangedWarenkorb = false;
            m_nID = ListWarenkorb.SelectedIndex;
            ImageData image = m_ImageList[m_nID];
            TextCount.Text = image.Count.ToString();
            ComboFormatWarenkorb.SelectedItem = image.Size;
            ComboPaperWarenkorb.SelectedItem = image.Paper;
            CheckBoxBorder.IsChecked = image.Border;
            CheckBoxGreyScale.IsChecked = image.GreyScale;
            CheckBoxSepia.IsChecked = image.Sepia;
            // The sliders get the line's stored position, so its crop is restored.
            SliderImageSectionH.Value = image.SectionPosition.X;
            SliderImageSectionV.Value = image.SectionPosition.Y;
            m_bHandleSelectionChangedWarenkorb = true;
            PanelEditor.IsEnabled = true;

            // The rectangles are sized before the guard is lifted and SetVerschnitt runs once,
            // because SetVerschnitt reads their sizes.
            SetAusschnittRects();
            m_bUpdateWarenkorb = true;
            SetVerschnitt();
        }

        private void EditorWarenkorb_Changed(object sender, RoutedEventArgs e)
        {
            // Shared by the editor controls; after the guard it copies every editor value into
            // line m_nID and then recomputes in the same order as a selection does.
            if (!m_bUpdateWarenkorb) return;

            ImageData image = m_ImageList[m_nID];
            int nCount;
            // Only a positive integer replaces the count: "0", "-2" or "abc" leave the old count.
            if (int.TryParse(TextCount.Text, out nCount) && nCount > 0) image.Count = nCount;
            image.Size = (string)ComboFormatWarenkorb.SelectedItem;
            image.Paper = (string)ComboPaperWarenkorb.SelectedItem;
            image.Border = CheckBoxBorder.IsChecked.Value;
            image.GreyScale = CheckBoxGreyScale.IsChecked.Value;
            image.Sepia = CheckBoxSepia.IsChecked.Value;
            // Size may have changed, so SizeExact and IsCroppingPossible are recomputed before the
            // rectangles and the crop; the slider positions are kept.
            SetFormat(image);

            SetAusschnittRects();
            SetVerschnitt();
            UpdatePriceOverview();
        }

        // RectVerschnitt: das ganze Bild; RectAusschnitt: der Druck (ohne Rand) in derselben Lage,
        // in RectVerschnitt eingepasst und mittig. SetVerschnitt verschiebt ihn dann per Slider.
        private void SetAusschnittRects()
        {
            // Example: a 4000 by 3000 image gives factor 0.06 and a 240 by 180 RectVerschnitt; a
            // 150 by 100 print fits with factor min(1.6, 1.8) = 1.6, so RectAusschnitt is 240 by
            // 160 at left 0, top 10.
            ImageData image = m_ImageList[m_nID];
            double factor = 240 / Math.Max(image.ImageSize.Width, image.ImageSize.Height);
            RectVerschnitt.Width = image.ImageSize.Width * factor;
            RectVerschnitt.Height = image.ImageSize.Height * factor;
            RectVerschnitt.Fill = new ImageBrush(image.PreviewImage);

            double width = image.SizeExact.Width;       // die längere Seite
            double height = image.SizeExact.Height;
            if (image.Border)
            {
                width -= 8;
                height -= 8;
            }
            // For a portrait image the print's sides are swapped so that it has the same
            // orientation as the image.
            if (image.ImageSize.Width < image.ImageSize.Height)
            {
                double portrait = width;
                width = height;
                height = portrait;
            }
            factor = Math.Min(RectVerschnitt.Width / width, RectVerschnitt.Height / height);
            RectAusschnitt.Width = RectPrintPreview.Width = width * factor;
            RectAusschnitt.Height = RectPrintPreview.Height = height * factor;
            Canvas.SetLeft(RectAusschnitt, (RectVerschnitt.Width - RectAusschnitt.Width) / 2);
            Canvas.SetTop(RectAusschnitt, (RectVerschnitt.Height - RectAusschnitt.Height) / 2);
        }

        // Die Postleitzahl folgt dem gewählten Land
        private void ComboCountry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each country index picks a suffix for the PLZ properties, and the text boxes are
            // bound again to those properties. Values typed before switching stay in the other
            // country's property. ValidatesOnExceptions shows exceptions from the setters as
            // validation errors on the boxes.
            string strCountry = m_strPLZCountry[ComboCountry.SelectedIndex];
            TextPLZ.SetBinding(TextBox.TextProperty, new Binding("PLZ" + strCountry) { ValidatesOnExceptions = true });
            TextPLZLief.SetBinding(TextBox.TextProperty, new Binding("PLZLief" + strCountry) { ValidatesOnExceptions = true });
        }

        private void CheckOrderData()
        {
            // Collects one message per problem and shows the order buttons only when there is
            // none.
            List<string> missing = new List<string>();
            if (m_ImageList.Count == 0) missing.Add("Der Warenkorb ist leer.");

            // Customer keeps rejected values out, so its held values are checked against the
            // properties' own attributes: a field left empty or never set is null.
            string strCountry = m_strPLZCountry[ComboCountry.SelectedIndex];
            string[] strFields = { "FirstName", "LastName", "Street", "StreetNr", "PLZ" + strCountry, "Ort", "Mail" };
            string[] strLabels = { "Vorname", "Nachname", "Straße", "Hausnummer", "PLZ", "Ort", "E-Mail" };
            // Zip pairs each property with its label and stops at the shorter array, so the six
            // delivery fields pair with the first six labels and the delivery address has no
            // e-mail check.
            List<Tuple<string, string>> fields = strFields.Zip(strLabels, Tuple.Create).ToList();
            if (CheckBoxLieferanschrift.IsChecked.Value)
            {
                string[] strFieldsLief = { "FirstNameLief", "LastNameLief", "StreetLief", "StreetNrLief", "PLZLief" + strCountry, "OrtLief" };
                fields.AddRange(strFieldsLief.Zip(strLabels, (strField, strLabel) => Tuple.Create(strField, strLabel + " (Lieferanschrift)")));
            }
            foreach (Tuple<string, string> field in fields)
            {
                var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // Reads the property by name through reflection and checks it against its own
                // DataAnnotations attributes; when validation fails, results holds at least one
                // entry and the first message is shown.
                object value = typeof(Customer).GetProperty(field.Item1).GetValue(m_Customer);
                if (!Validator.TryValidateProperty(value, new ValidationContext(m_Customer) { MemberName = field.Item1 }, results))
                    missing.Add(field.Item2 + ": " + results[0].ErrorMessage);
            }

            if (!CheckBoxAGB.IsChecked.Value) missing.Add("Bitte akzeptieren Sie im Warenkorb die AGB und die Widerrufsbelehrung.");

            TextOrderCheck.Text = string.Join("\n", missing);
            // Both order buttons share one state: visible only when the list of messages is empty.
            ButtonBestellen.Visibility = ButtonOrderSaveLocal.Visibility = missing.Count == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// One file of the order folder: a picture read from SourceFile, or the XML or text file
        /// held in Data. Line is set on the last file of an order line, which is then Uploaded.
        /// </summary>
        private class OrderFile
        {
            /// <summary>
            /// SourceFile and Data are meant to be used one at a time: Open uses SourceFile when it
            /// is set and Data otherwise.
            /// </summary>
            public string Name, SourceFile;
            public byte[] Data;
            public ImageData Line;

            public Stream Open()
            {
                // The caller owns the returned stream and disposes it after copying or uploading.
                return SourceFile != null ? File.OpenRead(SourceFile) : new MemoryStream(Data);
            }
        }

        // Die Dateien des Auftrags, für den Upload und für das Speichern im Ordner
        private List<OrderFile> GetOrderFiles()
        {
            // Refreshes prices first, so the serialized lines and the sum in the text file are
            // current. The list holds the image files in basket order, then the XML file, then the
            // text file; image files are read only when Open is called.
            UpdatePriceOverview();
            List<OrderFile> files = new List<OrderFile>();
            foreach (ImageData image in m_ImageList)
            {
                // The prefix is the 1-based line number with four digits plus "_", with a fixed
                // marker for 3D lines: line ID 0 with "Foto 1.jpg" becomes "0001_Foto 1.jpg". The
                // marker is added outside UmlauteErsetzen, so its characters are kept.
                string strPrefix = AddNulls(image.ID + 1) + "_" + (image.Print3D ? "&d&" : "");
                // For a left/right pair, Line is set only on the right file, so the line counts as
                // uploaded only after both of its files.
                files.Add(new OrderFile { Name = strPrefix + UmlauteErsetzen(image.Filename), SourceFile = image.FileFullname, Line = image.FileFullnameRight == null ? image : null });
                if (image.FileFullnameRight != null)
                {
                    files.Add(new OrderFile { Name = strPrefix + UmlauteErsetzen(System.IO.Path.GetFileName(image.FileFullnameRight)), SourceFile = image.FileFullnameRight, Line = image });
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // The whole basket goes into one XML file named after the order ID.
                new XmlSerializer(typeof(ObservableCollection<ImageData>)).Serialize(stream, m_ImageList);
                files.Add(new OrderFile { Name = m_strOrderID + ".xml", Data = stream.ToArray() });
            }

            Customer c = m_Customer;
            // The text file lists the order ID, address, optional delivery address and sum, with
            // CRLF line ends, encoded as UTF-8.
            string strText = "Auftrag " + m_strOrderID + "\r\n" + c.FirstName + " " + c.LastName + "\r\n" + c.Zusatz + "\r\n" +
                c.Street + " " + c.StreetNr + "\r\n" + c.PLZ + " " + c.Ort + "\r\n" + ComboCountry.SelectedItem + "\r\n" + c.Mail + "\r\n";
            if (CheckBoxLieferanschrift.IsChecked.Value)
                strText += "Lieferanschrift:\r\n" + c.FirstNameLief + " " + c.LastNameLief + "\r\n" + c.ZusatzLief + "\r\n" +
                    c.StreetLief + " " + c.StreetNrLief + "\r\n" + c.PLZLief + " " + c.OrtLief + "\r\n";
            strText += "Summe: " + m_ImageList.Sum(image => image.Price).ToString("0.00") + " €\r\n";
            files.Add(new OrderFile { Name = m_strOrderID + ".txt", Data = System.Text.Encoding.UTF8.GetBytes(strText) });
            return files;
        }

        private void SetTabsEnabled(bool bEnabled)
        {
            // Switches all tabs together; it is used to lock the window during an upload and to
            // unlock it for a new order.
            TabItem_Auswahl.IsEnabled = TabItem_Anschrift.IsEnabled = TabItem_Warenkorb.IsEnabled = TabItem_Order.IsEnabled = bEnabled;
            TabItem_More.IsEnabled = TabItem_Help.IsEnabled = TabWiderruf.IsEnabled = TabAGB.IsEnabled = TabDatenschutz.IsEnabled = TabKontakt.IsEnabled = TabImpressum.IsEnabled = bEnabled;
        }

        private void ButtonBestellen_Click(object sender, RoutedEventArgs e)
        {
            // The order ID is the local time to the second in yyyyMMdd_HHmmss form, "_", and the
            // last name passed through UmlauteErsetzen; it names the remote folder and the XML and
            // text files.
            m_strOrderID = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + UmlauteErsetzen(m_Customer.LastName);
            // Host and port are read here on the UI thread, because the background task must not
            // touch the text boxes.
            string strHost = TextServer.Text;
            string strPort = TextPort.Text;
            m_strUploadTarget = ConfigurationManager.AppSettings["SftpUser"] + "@" + strHost + ":" + strPort + ConfigurationManager.AppSettings["SftpFolder"];

            // The tabs are locked first, so the basket cannot change while its files are listed
            // and sent.
            SetTabsEnabled(false);
            ButtonBestellen.Visibility = ButtonOrderSaveLocal.Visibility = ButtonNeueBestellung.Visibility = Visibility.Hidden;
            ExpanderUploadOptions.Visibility = Visibility.Collapsed;
            Grid_UploadInfo.Visibility = ButtonBestellenAbbrechen.Visibility = Visibility.Visible;
            PanelUploadInfo.Children.Clear();
            m_bUploadRunning = true;
            m_bCancelUpload = false;

            // GetOrderFiles reads controls and updates price texts, so it runs here before the
            // work moves to a background task.
            List<OrderFile> files = GetOrderFiles();
            Task.Run(() => UploadOrder(files, strHost, strPort));
        }

        // Läuft im Hintergrund; die Anzeige wird über den Dispatcher aktualisiert
        private void UploadOrder(List<OrderFile> files, string strHost, string strPort)
        {
            // Runs on a pool thread; every control access goes through the Dispatcher. Any
            // exception, including a bad port number, a failed login or an existing folder, adds a
            // red line and calls CancelOrder on the UI thread. The final block always runs and
            // resets the progress display.
            try
            {
                Dispatcher.Invoke(() => AddUploadInfo("Verbinde mit " + m_strUploadTarget));
                using (SftpClient client = new SftpClient(strHost, int.Parse(strPort), ConfigurationManager.AppSettings["SftpUser"], ConfigurationManager.AppSettings["SftpPassword"]))
                {
                    client.Connect();
                    // Trailing slashes are removed from the configured folder, so exactly one "/"
                    // comes before the order ID.
                    string strFolder = ConfigurationManager.AppSettings["SftpFolder"].TrimEnd('/') + "/" + m_strOrderID;
                    client.CreateDirectory(strFolder);
                    Dispatcher.Invoke(() => AddUploadInfo("Ordner " + strFolder + " angelegt", 1));

                    foreach (OrderFile file in files)
                    {
                        // Checked before each file, so a cancel between files starts no further
                        // transfer.
                        if (m_bCancelUpload) break;
                        Dispatcher.Invoke(() =>
                        {
                            UploadInfoFile.Text = file.Name;
                            ProgressUpload.Value = 0;
                            AddUploadInfo("Übertrage " + file.Name);
                        });
                        using (Stream stream = file.Open())
                        {
                            // At least 1, so an empty file does not divide by zero; 50000 of
                            // 200000 bytes gives a progress of 25.
                            double length = Math.Max(stream.Length, 1);
                            var result = (SftpUploadAsyncResult)client.BeginUploadFile(stream, strFolder + "/" + file.Name, null, null,
                                nBytes => Dispatcher.BeginInvoke(new Action(() => ProgressUpload.Value = 100 * nBytes / length)));
                            // Polls every 100 ms; once cancel is requested, the upload is marked
                            // as cancelled and the loop waits for the transfer to end.
                            while (!result.AsyncWaitHandle.WaitOne(100))
                            {
                                if (m_bCancelUpload) result.IsUploadCanceled = true;
                            }
                            client.EndUploadFile(result);
                        }
                        // After a cancelled transfer the file is neither marked nor logged as
                        // transferred.
                        if (m_bCancelUpload) break;
                        Dispatcher.Invoke(() =>
                        {
                            // Uploaded is set on the UI thread, because the lines are bound to the
                            // basket list.
                            if (file.Line != null) file.Line.Uploaded = true;
                            AddUploadInfo(file.Name + " übertragen", 1);
                        });
                    }
                    client.Disconnect();
                }
                // Green message on success, red when the loop ended through cancel.
                Dispatcher.Invoke(() => AddUploadInfo(m_bCancelUpload ? "Übertragung abgebrochen, Verbindung getrennt" : "Bestellung " + m_strOrderID + " übertragen", m_bCancelUpload ? 2 : 1));
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    AddUploadInfo("Fehler bei der Übertragung: " + ex.Message, 2);
                    CancelOrder();
                });
            }
            Dispatcher.Invoke(() =>
            {
                m_bUploadRunning = false;
                Grid_UploadInfo.Visibility = ButtonBestellenAbbrechen.Visibility = Visibility.Hidden;
                ButtonNeueBestellung.Visibility = Visibility.Visible;
            });
        }

        private void ButtonBestellenAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Same as the cancel path the upload uses on errors.
            CancelOrder();
        }

        private void ButtonOrderSaveLocal_Click(object sender, RoutedEventArgs e)
        {
            // Writes the same files as an upload into a new folder below the chosen one, on the UI
            // thread and without the progress display.
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            if (folderDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            // Same order ID scheme as ButtonBestellen_Click; the log header then shows the local
            // folder as the target.
            m_strOrderID = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + UmlauteErsetzen(m_Customer.LastName);
            string strFolder = System.IO.Path.Combine(folderDlg.SelectedPath, m_strOrderID);
            m_strUploadTarget = strFolder;
            PanelUploadInfo.Children.Clear();
            try
            {
                // CreateDirectory does not fail on an existing folder, and File.Create overwrites
                // files of the same name.
                Directory.CreateDirectory(strFolder);
                AddUploadInfo("Ordner " + strFolder + " angelegt", 1);
                foreach (OrderFile file in GetOrderFiles())
                {
                    AddUploadInfo("Speichere " + file.Name);
                    using (Stream source = file.Open())
                    using (FileStream target = File.Create(System.IO.Path.Combine(strFolder, file.Name)))
                    {
                        source.CopyTo(target);
                    }
                    // Lines are marked as they are saved, so after an error the lines saved before
                    // it stay marked.
                    if (file.Line != null) file.Line.Uploaded = true;
                }
                AddUploadInfo("Bestellung " + m_strOrderID + " gespeichert", 1);
                ButtonBestellen.Visibility = ButtonOrderSaveLocal.Visibility = Visibility.Hidden;
                ButtonNeueBestellung.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // After an error the order buttons stay visible, so saving or ordering can be
                // tried again.
                AddUploadInfo("Fehler beim Speichern: " + ex.Message, 2);
            }
        }

        private void ButtonNeueBestellung_Click(object sender, RoutedEventArgs e)
        {
            // The guard is cleared first, so the selection change caused by Clear and any later
            // editor events do not touch the removed lines.
            m_bUpdateWarenkorb = false;
            m_ImageList.Clear();
            PanelUploadInfo.Children.Clear();
            ViewerUploadInfo.Visibility = Visibility.Collapsed;
            RectVerschnitt.Fill = RectPrintPreview.Fill = null;
            PanelEditor.IsEnabled = false;
            ExpanderUploadOptions.Visibility = Visibility.Visible;
            // Address data in m_Customer is kept; only the basket, the log and the preview are
            // reset before the first tab is selected.
            SetTabsEnabled(true);
            ButtonNeueBestellung.Visibility = Visibility.Hidden;
            MainTabControl.SelectedIndex = 0;
        }
    }
}
