/*
 * Defines two data classes nested in MainWindow: ImageData, which holds one picture's settings,
 * and Customer, which holds two address blocks. Each ImageData setter stores a value only when it
 * differs from the current one, then raises PropertyChanged with the property's name so bound WPF
 * controls refresh. XmlSerializer skips members marked XmlIgnore, so after reading back they hold
 * 0, null or false. Each Customer setter first runs the DataAnnotations Validator on that
 * property's attributes, so an invalid value throws ValidationException and the old value stays.
 * The PLZ variants of one address share a single field, so the variant assigned last sets what all
 * of them return.
 */
using Microsoft.Win32;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Net.Http;
using System.Net;
using System.Windows.Automation.Peers;
using System.ComponentModel.DataAnnotations;
using static PhotoCenter.MainWindow.ImageData;
using static System.Net.WebRequestMethods;
using System.Threading;
using Monitor = System.Threading.Monitor;
using System.Windows.Forms.VisualStyles;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Security.Cryptography;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Forms;
using Point = System.Windows.Point;
using Mouse = System.Windows.Input.Mouse;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using Path = System.IO.Path;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Windows.Media.Effects;
using Application = System.Windows.Application;
using PhotoCenter.Properties;

namespace PhotoCenter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ImageData has only the implicit public parameterless constructor, which XmlSerializer
        /// needs. A new instance therefore starts with null strings, 0, false, and 0x0 Size and
        /// Point values, and no setter runs until a value is assigned.
        /// </summary>
        public class ImageData : INotifyPropertyChanged
        {
            private int id;					// Index of the Data inarray imageData
            /// <summary>
            /// XmlIgnore keeps ID out of serialized XML, so an instance read back from XML has ID 0
            /// until the caller assigns it.
            /// </summary>
            [XmlIgnore]
            public int ID
            {
                get { return this.id; }
                set
                {
                    // The change check comes before the write, so assigning the value already held
                    // raises no event and spares bound controls a redundant refresh. For strings,
                    // != compares contents, so an equal but separate string instance also counts
                    // as no change. Every setter below follows this same pattern.
                    if (value != this.id)
                    {
                        // The field is written before the event is raised, so handlers that read
                        // ID see the new value. The name passed must match the property name
                        // exactly, or bindings listening for that name do not refresh.
                        this.id = value; onPropertyChanged(this, "ID");
                    }
                }
            }
            private string product;					// Shop for which the picture is ordered
            public string Product
            {
                get { return this.product; }
                set
                {
                    if (value != this.product)
                    {
                        this.product = value; onPropertyChanged(this, "Product");
                    }
                }
            }
            /// <summary>
            /// Filename, FileFullname and FileFullnameRight are three separate strings. None is
            /// derived from another here, so changing one leaves the others as they were.
            /// </summary>
            private string filename;				// first part of the filename
            public string Filename
            {
                get { return this.filename; }
                set
                {
                    if (value != this.filename)
                    {
                        this.filename = value; onPropertyChanged(this, "Filename");
                    }
                }
            }
            private string filefullname;			// full path and file name of the picture
            public string FileFullname
            {
                get { return this.filefullname; }
                set
                {
                    if (value != this.filefullname)
                    {
                        this.filefullname = value; onPropertyChanged(this, "FileFullname");
                    }
                }
            }

            private string filefullnameRight;     // full path and file name of the picture
            public string FileFullnameRight
            {
                get { return this.filefullnameRight; }
                set
                {
                    if (value != this.filefullnameRight)
                    {
                        this.filefullnameRight = value; onPropertyChanged(this, "FileFullnameRight");
                    }
                }
            }

            private BitmapImage previewimage;		// Preview of the picture
            /// <summary>
            /// BitmapImage has no value equality, so != compares references: a new BitmapImage of
            /// the same picture always counts as a change and raises the event. XmlIgnore leaves
            /// the preview out of XML, so it is null after reading back.
            /// </summary>
            [XmlIgnore]
            public BitmapImage PreviewImage
            {
                get { return this.previewimage; }
                set
                {
                    if (value != this.previewimage)
                    {
                        this.previewimage = value; onPropertyChanged(this, "PreviewImage");
                    }
                }
            }
            /// <summary>
            /// Any int is stored as given, including zero or a negative number; the setter only
            /// checks whether it changed.
            /// </summary>
            private int count;						// number of times a motif is ordered
            public int Count
            {
                get { return this.count; }
                set
                {
                    if (value != this.count)
                    {
                        this.count = value; onPropertyChanged(this, "Count");
                    }
                }
            }
            /// <summary>
            /// Paper, Size, Mode and Ratio are free text. The setters accept any string, null
            /// included, and check nothing beyond whether it changed.
            /// </summary>
            private string paper;					// paper matt/glossy
            public string Paper
            {
                get { return this.paper; }
                set
                {
                    if (value != this.paper)
                    {
                        this.paper = value; onPropertyChanged(this, "Paper");
                    }
                }
            }

            private string size;					// size e.g. 10x15, 15x10, 75x70 Ü
            public string Size
            {
                get { return this.size; }
                set
                {
                    if (value != this.size)
                    {
                        this.size = value; onPropertyChanged(this, "Size");
                    }
                }
            }

            private System.Windows.Size sizeExact;			// exact size e.g. 10.14x15.12, 15x10, 75x70.00
            /// <summary>
            /// Size is a struct whose != compares Width and Height, so assigning new Size(10, 15)
            /// over an equal value raises nothing. Unlike the string Size property, this one
            /// carries fractional dimensions.
            /// </summary>
            public System.Windows.Size SizeExact
            {
                get { return this.sizeExact; }
                set
                {
                    if (value != this.sizeExact)
                    {
                        this.sizeExact = value; onPropertyChanged(this, "SizeExact");
                    }
                }
            }

            /// <summary>
            /// Neither Size value is marked XmlIgnore, so both are written to and read from XML
            /// along with the string fields.
            /// </summary>
            private System.Windows.Size imageSize; // image_pixel size e.g. 10x15 inch, 15x10, 75x70
            public System.Windows.Size ImageSize
            {
                get { return this.imageSize; }
                set
                {
                    if (value != this.imageSize)
                    {
                        this.imageSize = value; onPropertyChanged(this, "ImageSize");
                    }
                }
            }
            private decimal price;				// Price of the picture
            /// <summary>
            /// Decimal equality ignores scale, so assigning 1.00m over 1.0m counts as no change:
            /// the field keeps 1.0 and its ToString output stays "1.0". XmlIgnore leaves the price
            /// out of XML, so it is 0 after reading back.
            /// </summary>
            [XmlIgnore]
            public decimal Price
            {
                get { return this.price; }
                set
                {
                    if (value != this.price)
                    {
                        this.price = value; onPropertyChanged(this, "Price");
                    }
                }
            }

            private string strprice;				// Display Price of the picture as string
            /// <summary>
            /// strPrice is held apart from Price, and nothing here updates one when the other
            /// changes. Whoever sets Price must also set this text for the two to match. The event
            /// name uses the lowercase s of the property.
            /// </summary>
            [XmlIgnore]
            public string strPrice
            {
                get { return this.strprice; }
                set
                {
                    if (value != this.strprice)
                    {
                        this.strprice = value; onPropertyChanged(this, "strPrice");
                    }
                }
            }

            private string strprice_einzel;				// Display Price of the picture as string
            /// <summary>
            /// Like strPrice, this is independent of Price and left out of XML; the event name
            /// again repeats the property name with its exact casing.
            /// </summary>
            [XmlIgnore]
            public string strPrice_einzel
            {
                get { return this.strprice_einzel; }
                set
                {
                    if (value != this.strprice_einzel)
                    {
                        this.strprice_einzel = value; onPropertyChanged(this, "strPrice_einzel");
                    }
                }
            }

            private string mode;					// mode for  granularity e.g. 40x60
            public string Mode
            {
                get { return this.mode; }
                set
                {
                    if (value != this.mode)
                    {
                        this.mode = value; onPropertyChanged(this, "Mode");
                    }
                }
            }
            private string ratio;					// Aspect ratio of the picture
            public string Ratio
            {
                get { return this.ratio; }
                set
                {
                    if (value != this.ratio)
                    {
                        this.ratio = value; onPropertyChanged(this, "Ratio");
                    }
                }
            }
            private double ratioExact;				// Exact ratio of the picture postcard = 1.4828
            /// <summary>
            /// Double != compares exact values, so a tiny rounding difference counts as a change.
            /// NaN never equals itself, so assigning NaN raises the event every time. RatioExact is
            /// not serialized, while the Ratio string is.
            /// </summary>
            [XmlIgnore]
            public double RatioExact
            {
                get { return this.ratioExact; }
                set
                {
                    if (value != this.ratioExact)
                    {
                        this.ratioExact = value; onPropertyChanged(this, "RatioExact");
                    }
                }
            }

            /// <summary>
            /// DSC and CHIP are separate flags. Nothing here makes them exclusive, so both may be
            /// set on the same instance.
            /// </summary>
            private bool dsc;						// the picture is from DSC
            public bool DSC
            {
                get { return this.dsc; }
                set
                {
                    if (value != this.dsc)
                    {
                        this.dsc = value; onPropertyChanged(this, "DSC");
                    }
                }
            }

            private bool chip;						// the picture is from a memory card
            public bool CHIP
            {
                get { return this.chip; }
                set
                {
                    if (value != this.chip)
                    {
                        this.chip = value; onPropertyChanged(this, "CHIP");
                    }
                }
            }

            /// <summary>
            /// Border, GreyScale and Sepia are independent; setting GreyScale does not clear Sepia,
            /// so both can be true at once.
            /// </summary>
            private bool border;					// a white border is to be added to the picture
            public bool Border
            {
                get { return this.border; }
                set
                {
                    if (value != this.border)
                    {
                        this.border = value; onPropertyChanged(this, "Border");
                    }
                }
            }
            private bool greyscale;					// the picture is to be greyscaled
            public bool GreyScale
            {
                get { return this.greyscale; }
                set
                {
                    if (value != this.greyscale)
                    {
                        this.greyscale = value; onPropertyChanged(this, "GreyScale");
                    }
                }
            }

            private bool sepia;						// the picture is to be sepia colored
            public bool Sepia
            {
                get { return this.sepia; }
                set
                {
                    if (value != this.sepia)
                    {
                        this.sepia = value; onPropertyChanged(this, "Sepia");
                    }
                }
            }

            private bool pd_mode;					// The picture was sent as a PopDesign
            public bool PD_Mode
            {
                get { return this.pd_mode; }
                set
                {
                    if (value != this.pd_mode)
                    {
                        this.pd_mode = value; onPropertyChanged(this, "PD_Mode");
                    }
                }
            }

            private byte kapa;						// Canvas thickness 0=none or 16, 20 or 36 mm
            /// <summary>
            /// Kapa is a byte, so only 0 to 255 fit and a larger int has to be cast by the caller;
            /// the setter itself accepts any byte.
            /// </summary>
            public byte Kapa
            {
                get { return this.kapa; }
                set
                {
                    if (value != this.kapa)
                    {
                        this.kapa = value; onPropertyChanged(this, "Kapa");
                    }
                }
            }


            /// <summary>
            /// Cut_Poster is stored as given; the setter does not look at Poster or the ratio
            /// fields.
            /// </summary>
            private bool cut_poster;				// The picture is to be cropped after the 1:1 ratio for posters
            public bool Cut_Poster
            {
                get { return this.cut_poster; }
                set
                {
                    if (value != this.cut_poster)
                    {
                        this.cut_poster = value; onPropertyChanged(this, "Cut_Poster");
                    }
                }
            }
            private bool kapa_haken;				// With hook for hanging the canvas
            public bool Kapa_Haken
            {
                get { return this.kapa_haken; }
                set
                {
                    if (value != this.kapa_haken)
                    {
                        this.kapa_haken = value; onPropertyChanged(this, "Kapa_Haken");
                    }
                }
            }

            private int kapa_haken_count;			// 0=None, 1=with one hook, 2=with 2 hooks

            /// <summary>
            /// Kapa_Haken_Count is kept separately from Kapa_Haken: setting the count does not
            /// change the bool, nor the other way round, so callers keep the two consistent
            /// themselves.
            /// </summary>
            public int Kapa_Haken_Count
            {
                get { return this.kapa_haken_count; }
                set
                {
                    if (value != this.kapa_haken_count)
                    {
                        this.kapa_haken_count = value; onPropertyChanged(this, "Kapa_Haken_Count");
                    }
                }
            }

            private string str_StickerMotivePerBlock;				// Number of each sticker motif per sticker sheet

            /// <summary>
            /// The count is kept as text. Nothing here parses or checks it, so any string, null
            /// included, is stored.
            /// </summary>
            public string Str_StickerMotivePerBlock
            {
                get { return this.str_StickerMotivePerBlock; }
                set
                {
                    if (value != this.str_StickerMotivePerBlock)
                    {
                        this.str_StickerMotivePerBlock = value; onPropertyChanged(this, "Str_StickerMotivePerBlock");
                    }
                }
            }

            private bool b_pvc_holidays;

            /// <summary>
            /// B_pvc_holidays, Str_pvc_holidays and Str_pvc_rueckseite are three independent
            /// values; setting the flag neither sets nor clears either string.
            /// </summary>
            public bool B_pvc_holidays
            {
                get { return this.b_pvc_holidays; }
                set
                {
                    if (value != this.b_pvc_holidays)
                    {
                        this.b_pvc_holidays = value; onPropertyChanged(this, "B_pvc_holidays");
                    }
                }
            }


            private string str_pvc_rueckseite;

            public string Str_pvc_rueckseite
            {
                get { return this.str_pvc_rueckseite; }
                set
                {
                    if (value != this.str_pvc_rueckseite)
                    {
                        this.str_pvc_rueckseite = value; onPropertyChanged(this, "Str_pvc_rueckseite");
                    }
                }
            }

            private string str_pvc_holidays;

            public string Str_pvc_holidays
            {
                get { return this.str_pvc_holidays; }
                set
                {
                    if (value != this.str_pvc_holidays)
                    {
                        this.str_pvc_holidays = value; onPropertyChanged(this, "Str_pvc_holidays");
                    }
                }
            }

            /// <summary>
            /// Package is independent of PVC and the sticker flags; none of their setters changes
            /// it.
            /// </summary>
            private bool package;					// with PVC or Acryl packaging

            public bool Package
            {
                get { return this.package; }
                set
                {
                    if (value != this.package)
                    {
                        this.package = value; onPropertyChanged(this, "Package");
                    }
                }
            }

            private bool sticker;					// Motif is a sticker (sticker sheet)
            public bool Sticker
            {
                get { return this.sticker; }
                set
                {
                    if (value != this.sticker)
                    {
                        this.sticker = value; onPropertyChanged(this, "Sticker");
                    }
                }
            }

            private bool sticker_39x58;				// Motif is a 39x58 sticker (sticker sheet)
            /// <summary>
            /// Sticker_39x58 is a separate flag from Sticker; setting one leaves the other as it
            /// is.
            /// </summary>
            public bool Sticker_39x58
            {
                get { return this.sticker_39x58; }
                set
                {
                    if (value != this.sticker_39x58)
                    {
                        this.sticker_39x58 = value; onPropertyChanged(this, "Sticker_39x58");
                    }
                }
            }


            private bool poster;					// The motif is a Poster (send with &p&'s flag)
            /// <summary>
            /// Poster, PVC, Keychain, Print3D, PrintLeinwand and Print3DReady are independent
            /// bools. No setter clears the others, so several can be true on one instance.
            /// </summary>
            public bool Poster
            {
                get { return this.poster; }
                set
                {
                    if (value != this.poster)
                    {
                        this.poster = value; onPropertyChanged(this, "Poster");
                    }
                }
            }

            private bool pvc;						// The motif is a PVC sticker (send with &v&'s flag)
            public bool PVC
            {
                get { return this.pvc; }
                set
                {
                    if (value != this.pvc)
                    {
                        this.pvc = value; onPropertyChanged(this, "PVC");
                    }
                }
            }

            private bool keychain;					// The motif is a keychain (keying) (send with &k&'s flag)
            public bool Keychain
            {
                get { return this.keychain; }
                set
                {
                    if (value != this.keychain)
                    {
                        this.keychain = value; onPropertyChanged(this, "Keychain");
                    }
                }
            }

            private bool print3D;					// The motif is a 3D product (send with &d&'s flag)
            public bool Print3D
            {
                get { return this.print3D; }
                set
                {
                    if (value != this.print3D)
                    {
                        this.print3D = value; onPropertyChanged(this, "Print3D");
                    }
                }
            }

            private bool printLeinwand;					// The motif is a Leinwand product 
            public bool PrintLeinwand
            {
                get { return this.printLeinwand; }
                set
                {
                    if (value != this.printLeinwand)
                    {
                        this.printLeinwand = value; onPropertyChanged(this, "PrintLeinwand");
                    }
                }
            }

            private bool print3DReady;				// The image is for a produit with 3D mapping (send with &3&'s flag)
            public bool Print3DReady
            {
                get { return this.print3DReady; }
                set
                {
                    if (value != this.print3DReady)
                    {
                        this.print3DReady = value; onPropertyChanged(this, "Print3DReady");
                    }
                }
            }

            private Point sectionPosition;				// starting point for the orientation
            /// <summary>
            /// Point is a struct, so != compares X and Y; the position is serialized with the other
            /// non-ignored members.
            /// </summary>
            public Point SectionPosition
            {
                get { return sectionPosition; }
                set
                {
                    if (value != this.sectionPosition)
                    {
                        this.sectionPosition = value; onPropertyChanged(this, "SectionPosition");
                    }
                }
            }

            private bool isCroppingPossible; // Cropping should be possible?
            /// <summary>
            /// IsCroppingPossible is only stored here; no other property's setter computes or
            /// changes it.
            /// </summary>
            public bool IsCroppingPossible
            {
                get { return this.isCroppingPossible; }
                set
                {
                    if (value != this.isCroppingPossible)
                    {
                        this.isCroppingPossible = value; onPropertyChanged(this, "IsCroppingPossible");
                    }
                }
            }


            private bool isVerschnittH;				// The orientation in the portrait tailor is horizontal

            /// <summary>
            /// IsVerschnittH and IsVerschnittV are separate flags. Setting one does not clear the
            /// other, so both may be true or both false.
            /// </summary>
            public bool IsVerschnittH
            {
                get { return this.isVerschnittH; }
                set
                {
                    if (value != this.isVerschnittH)
                    {
                        this.isVerschnittH = value; onPropertyChanged(this, "IsVerschnittH");
                    }
                }
            }

            private bool isVerschnittV;				// The orientation in the portrait tailor is vertical

            public bool IsVerschnittV
            {
                get { return this.isVerschnittV; }
                set
                {
                    if (value != this.isVerschnittV)
                    {
                        this.isVerschnittV = value; onPropertyChanged(this, "IsVerschnittV");
                    }
                }
            }

            private bool uploaded;					// the picture was uploaded

            /// <summary>
            /// Uploaded is left out of XML, so an instance read back from XML reports it as false
            /// until it is set.
            /// </summary>
            [XmlIgnore]
            public bool Uploaded
            {
                get { return this.uploaded; }
                set
                {
                    if (value != this.uploaded)
                    {
                        this.uploaded = value; onPropertyChanged(this, "Uploaded");
                    }
                }
            }

            /// <summary>
            /// The event is null until a handler subscribes; WPF bindings to an ImageData attach
            /// here.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The sender is passed in rather than taken from this, though every setter passes
            /// this. The null check skips raising when nobody has subscribed, which is the case
            /// while XmlSerializer fills a fresh instance.
            /// </summary>
            private void onPropertyChanged(object sender, string propertyName)
            {
                // A new PropertyChangedEventArgs carries only the name, so handlers re-read the
                // property to get the value.
                if (this.PropertyChanged != null) this.PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Unlike ImageData, Customer does not implement INotifyPropertyChanged, so bound controls
        /// are not told when code changes a property. Validation happens inside each setter, so a
        /// bad value throws at assignment time. The class has no parameterless constructor.
        /// </summary>
        public class Customer
        {
            public Customer(string firstName, string lastName, string street)
            {
            }
            private string m_FirstName;

            /// <summary>
            /// Required rejects null, empty and whitespace-only text. The pattern then allows 1 to
            /// 80 of the listed letters, whitespace and hyphens. With no length attribute, one
            /// letter is enough: "A" and "Anne-Marie" pass, while "Anne2" throws.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜé\\s-]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            public string FirstName
            {
                get
                {
                    return m_FirstName;
                }
                set
                {
                    // ValidateProperty looks up the property named by MemberName on this Customer
                    // and checks the value against its attributes. On failure it throws
                    // ValidationException with that attribute's ErrorMessage, and the assignment
                    // below never runs, so the old value stays. MemberName must match the property
                    // name, or the lookup itself throws.
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "FirstName" });
                    m_FirstName = value;
                }
            }

            private string m_LastName;
            /// <summary>
            /// Same pattern as FirstName plus a length of 2 to 80, so "A" matches the pattern but
            /// throws with "mindestens 2 Zeichen".
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜé\\s-]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string LastName
            {
                get
                {
                    return m_LastName;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "LastName" });
                    m_LastName = value;
                }
            }

            private string m_Zusatz;

            /// <summary>
            /// Zusatz has no validation attributes, so ValidateProperty accepts every value, null
            /// and empty included.
            /// </summary>
            public string Zusatz
            {
                get
                {
                    return m_Zusatz;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "Zusatz" });
                    m_Zusatz = value;
                }
            }

            private string m_Street;
            /// <summary>
            /// There is no pattern, so digits and punctuation are allowed; only presence and a
            /// length of 2 to 80 are checked.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string Street
            {
                get
                {
                    return m_Street;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "Street" });
                    m_Street = value;
                }
            }

            private string m_StreetNr;
            /// <summary>
            /// Any characters are allowed at a length of 1 to 80, so "12a" or "3-5" pass;
            /// whitespace alone still fails Required.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(80, ErrorMessage = "mindestens 1 Zeichen", MinimumLength = 1)]
            public string StreetNr
            {
                get
                {
                    return m_StreetNr;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "StreetNr" });
                    m_StreetNr = value;
                }
            }

            /// <summary>
            /// The pattern also allows one '.' or ',' between digit groups.
            /// StringLength 5 limits the total to exactly 5 characters, so "12345" passes but
            /// "1234" does not.
            /// </summary>
            private string m_PLZ;
            /// <summary>
            /// "12,45" also passes, since it matches the pattern and has exactly five characters.
            /// Empty text is rejected by Required, because the pattern attribute alone accepts
            /// empty values.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[0-9]*[0-9](|\\.[0-9]*[0-9]|,[0-9]*[0-9])?$", ErrorMessage = "nur Ziffern zulässig")]
            [StringLength(5, ErrorMessage = "5 Zeichen erforderlich", MinimumLength = 5)]
            public string PLZ
            {
                get
                {
                    return m_PLZ;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZ" });
                    m_PLZ = value;
                }
            }

            /// <summary>
            /// PLZ_AUT has no field of its own: it reads and writes m_PLZ and requires exactly 4
            /// characters. Setting "1010" here makes PLZ return "1010" too, although PLZ's own
            /// rules would reject it, because getters never validate.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[0-9]*[0-9](|\\.[0-9]*[0-9]|,[0-9]*[0-9])?$", ErrorMessage = "nur Ziffern zulässig")]
            [StringLength(4, ErrorMessage = "4 Zeichen erforderlich", MinimumLength = 4)]
            public string PLZ_AUT
            {
                get
                {
                    return m_PLZ;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZ_AUT" });
                    m_PLZ = value;
                }
            }

            /// <summary>
            /// PLZ_SWE is also backed by m_PLZ and has no pattern: any 5 to 10 characters pass, so
            /// "123 45" is stored as it is and then returned by PLZ and the other variants.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(10, ErrorMessage = "mind. 5 Zeichen erforderlich", MinimumLength = 5)]
            public string PLZ_SWE
            {
                get
                {
                    return m_PLZ;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZ_SWE" });
                    m_PLZ = value;
                }
            }

            /// <summary>
            /// PLZ_NLD shares m_PLZ as well and accepts 6 to 10 characters of any kind, for example
            /// "1234 AB" with its space.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(10, ErrorMessage = "mind. 6 Zeichen erforderlich", MinimumLength = 6)]
            public string PLZ_NLD
            {
                get
                {
                    return m_PLZ;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZ_NLD" });
                    m_PLZ = value;
                }
            }

            private string m_Ort;
            /// <summary>
            /// This pattern is like the name pattern but also admits '.' and '/', so "St. Gallen"
            /// passes here. The OrtLief pattern has no '.', so the same text throws there.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜ.é\\s-/]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string Ort
            {
                get
                {
                    return m_Ort;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "Ort" });
                    m_Ort = value;
                }
            }

            private string m_Mail;
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^(?(\")(\".+?\"@)|(([0-9a-zA-Z-]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-zA-Z-])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,6}))$", ErrorMessage = "ungültige Eingaebe")]
            [StringLength(80, ErrorMessage = "mindestens 4 Zeichen", MinimumLength = 4)]
            public string Mail
            {
                get
                {
                    return m_Mail;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "Mail" });
                    m_Mail = value;
                }
            }

            // 2. Anschrift

            private string m_FirstNameLief;

            /// <summary>
            /// The second address repeats the first block's rules on fields of its own, so changing
            /// one address never alters the other.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜé\\s-]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            public string FirstNameLief
            {
                get
                {
                    return m_FirstNameLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "FirstNameLief" });
                    m_FirstNameLief = value;
                }
            }
            private string m_LastNameLief;

            /// <summary>
            /// LastNameLief has the same rules as LastName: the listed letters, whitespace and
            /// hyphens, 2 to 80 characters.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜé\\s-]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string LastNameLief
            {
                get
                {
                    return m_LastNameLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "LastNameLief" });
                    m_LastNameLief = value;
                }
            }
            private string m_ZusatzLief;
            /// <summary>
            /// Unlike Zusatz, ZusatzLief is limited to 100 characters, with no minimum and no
            /// Required, so null and empty text pass while 101 characters throw.
            /// </summary>
            [StringLength(100, ErrorMessage = "max. 100 Zeichen")]
            public string ZusatzLief
            {
                get
                {
                    return m_ZusatzLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "ZusatzLief" });
                    m_ZusatzLief = value;
                }
            }

            private string m_StreetLief;
            /// <summary>
            /// StreetLief and StreetNrLief match Street and StreetNr: any characters, at lengths of
            /// 2 to 80 and 1 to 80.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string StreetLief
            {
                get
                {
                    return m_StreetLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "StreetLief" });
                    m_StreetLief = value;
                }
            }

            private string m_StreetNrLief;
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(80, ErrorMessage = "mindestens 1 Zeichen", MinimumLength = 1)]
            public string StreetNrLief
            {
                get
                {
                    return m_StreetNrLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "StreetNrLief" });
                    m_StreetNrLief = value;
                }
            }

            private string m_PLZLief;
            /// <summary>
            /// m_PLZLief is shared by PLZLief and its three variants below, just as m_PLZ is for
            /// the first address; the two fields never affect each other.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[0-9]*[0-9](|\\.[0-9]*[0-9]|,[0-9]*[0-9])?$", ErrorMessage = "nur Ziffern zulässig")]
            [StringLength(5, ErrorMessage = "5 Zeichen erforderlich", MinimumLength = 5)]
            public string PLZLief
            {
                get
                {
                    return m_PLZLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZLief" });
                    m_PLZLief = value;
                }
            }

            /// <summary>
            /// PLZLief_AUT reads and writes m_PLZLief and requires exactly 4 characters that fit
            /// the digit pattern.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[0-9]*[0-9](|\\.[0-9]*[0-9]|,[0-9]*[0-9])?$", ErrorMessage = "nur Ziffern zulässig")]
            [StringLength(4, ErrorMessage = "4 Zeichen erforderlich", MinimumLength = 4)]
            public string PLZLief_AUT
            {
                get
                {
                    return m_PLZLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZLief_AUT" });
                    m_PLZLief = value;
                }
            }

            /// <summary>
            /// PLZLief_SWE stores any 5 to 10 characters into m_PLZLief.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(10, ErrorMessage = "mind. 5 Zeichen erforderlich", MinimumLength = 5)]
            public string PLZLief_SWE
            {
                get
                {
                    return m_PLZLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZLief_SWE" });
                    m_PLZLief = value;
                }
            }

            /// <summary>
            /// PLZLief_NLD stores any 6 to 10 characters into m_PLZLief.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [StringLength(10, ErrorMessage = "mind. 6 Zeichen erforderlich", MinimumLength = 6)]
            public string PLZLief_NLD
            {
                get
                {
                    return m_PLZLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "PLZLief_NLD" });
                    m_PLZLief = value;
                }
            }


            private string m_OrtLief;
            /// <summary>
            /// Unlike Ort's pattern, this one has no '.', so "Bad Tölz" passes but "St. Gallen"
            /// throws.
            /// </summary>
            [Required(ErrorMessage = "Eingabe erforderlich")]
            [RegularExpression("^[a-zA-ZäöüßÄÖÜé\\s-/]{1,80}$", ErrorMessage = "Zahlen und Sonderzeichen nicht zulässig.")]
            [StringLength(80, ErrorMessage = "mindestens 2 Zeichen", MinimumLength = 2)]
            public string OrtLief
            {
                get
                {
                    return m_OrtLief;
                }
                set
                {
                    Validator.ValidateProperty(value, new ValidationContext(this, null, null) { MemberName = "OrtLief" });
                    m_OrtLief = value;
                }
            }
        }
    }
}
