using System.Text;
using System.Windows;

namespace HG_License_Repair
{
    public partial class App : Application
    {
        public App()
        {
            // LicenseRepairEngine reads slmgr output as Shift-JIS (code page 932).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
