using System.Windows;

namespace HG_Drive_Validator
{
    public partial class App : Application
    {
    }
}
