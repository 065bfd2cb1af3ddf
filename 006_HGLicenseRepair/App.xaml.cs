using System.Windows;

namespace HG_License_Repair
{
    public partial class App : Application
    {
    }
}
