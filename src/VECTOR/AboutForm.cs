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
                this.AdvancedText.Text = deviceInfo.AdvancedInfo;
                this.AdvancedText.Font = new Font("Microsoft Sans Serif", deviceInfo.FontAdvancedSize);
                this.AdvancedText.Location = new Point(deviceInfo.LocXAdvancedText, deviceInfo.LocYAdvancedText);
                this.AdvancedText.Size = new Size(deviceInfo.WidhtAdvancedText, deviceInfo.HeightAdvancedText);
            }
            OsInfoText.Text = OSInfo();
        }

        static String OSInfo()
        {
            string query = @"SELECT Caption, OSArchitecture FROM Win32_OperatingSystem";

            var searcher = new System.Management.ManagementObjectSearcher(query);

            foreach (System.Management.ManagementObject OS in searcher.Get())
            {
                //GET OS INFO WMI
                return "OS Info (WMI):" + OS["Caption"].ToString() + ", OSArch: " + OS["OSArchitecture"].ToString();
            }
            return "";
        }
    }
}
