/*
 * Fills the about dialog with product, company, version, runtime and OS text. The parameterised
 * constructor first runs the default one, so InitializeComponent has created every label before
 * anything is written to them. It then packs its arguments into a DeviceInfo and hands it to
 * SetLbl, which copies each field onto a label. SetLbl is public, so a caller can also pass its
 * own DeviceInfo after construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace VECTOR
{
    public partial class AboutForm : Form
    {

        public AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() is required: SetLbl writes to labels that only exist after
        /// InitializeComponent.
        /// </summary>
        public AboutForm(string version, string company, string product, string serialNumber, int option1, int option2)
            : this()
        {
            DeviceInfo info = new DeviceInfo();
            info.NameProduct = product;
            // Unit receives the same product string as NameProduct, so both labels show the
            // product.
            info.Unit = product;
            info.Version = version;
            info.SerialNumber = serialNumber;
            info.Company = company;
            info.Copyright = "Copyright \u00a9 " + company;
            info.FrameworkText = ".NET Framework " + Environment.Version.ToString();
            info.AdvancedInfo = "";
            // Each option1 bit among 0x01, 0x04, 0x08 and 0x10 appends one name plus a trailing
            // space, and no other bit adds anything; for example option1 = 0x09 gives "DTF GPS Map
            // ".
            if ((option1 & 0x01) != 0) info.AdvancedInfo += "DTF ";
            if ((option1 & 0x04) != 0) info.AdvancedInfo += "ARP ";
            if ((option1 & 0x08) != 0) info.AdvancedInfo += "GPS Map ";
            if ((option1 & 0x10) != 0) info.AdvancedInfo += "GPS Antenna Meas ";
            // A nonzero option2 is appended in hex without padding, so 255 gives "opt2: FF"; when
            // both options are zero AdvancedInfo stays empty and SetLbl hides the label.
            if (option2 != 0) info.AdvancedInfo += "opt2: " + option2.ToString("X");
            // These font, position and size values equal the designer's settings for the advanced
            // label, so the label keeps its designed place.
            info.FontAdvancedSize = 8F;
            info.LocXAdvancedText = 230;
            info.LocYAdvancedText = 133;
            info.WidthAdvancedText = 252;
            info.HeightAdvancedText = 20;
            SetLbl(info);
        }
        public void SetLbl(DeviceInfo deviceInfo)
        {
            PnaText.Text = deviceInfo.NameProduct;
            UnitText.Text = deviceInfo.Unit;
            VersionText.Text = deviceInfo.Version;
            SerialNumberText.Text = deviceInfo.SerialNumber;
            CompanyText.Text = deviceInfo.Company;
            CopyrightText.Text = deviceInfo.Copyright;

            //FRAMEWORK
            FrameworkText.Text = deviceInfo.FrameworkText;
            //ADVANCED INFO
            if (deviceInfo.AdvancedInfo == "")
                this.AdvancedText.Visible = false;
            else
            {
                // Text, font, location and size are applied only for a non-empty AdvancedInfo; an
                // empty string just hides the label and leaves these untouched.
                this.AdvancedText.Text = deviceInfo.AdvancedInfo;
                this.AdvancedText.Font = new Font("Microsoft Sans Serif", deviceInfo.FontAdvancedSize);
                this.AdvancedText.Location = new Point(deviceInfo.LocXAdvancedText, deviceInfo.LocYAdvancedText);
                this.AdvancedText.Size = new Size(deviceInfo.WidthAdvancedText, deviceInfo.HeightAdvancedText);
            }
            // The OS line is not taken from DeviceInfo; each SetLbl call runs a fresh WMI query.
            OsInfoText.Text = OSInfo();
        }

        /// <summary>
        /// Returns the caption and architecture of the first Win32_OperatingSystem object,
        /// disposing it on return. If the query yields no objects, the empty string is returned. No
        /// exception from WMI is caught here.
        /// </summary>
        static String OSInfo()
        {
            string query = @"SELECT Caption, OSArchitecture FROM Win32_OperatingSystem";

            using (var searcher = new System.Management.ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                foreach (System.Management.ManagementObject OS in results)
                {
                    //GET OS INFO WMI
                    using (OS)
                        return "OS Info (WMI):" + OS["Caption"].ToString() + ", OSArch: " + OS["OSArchitecture"].ToString();
                }
            }
            return "";
        }
    }
}
