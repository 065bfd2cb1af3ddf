using System.Windows;

namespace HG_Memory_Validator
{
    public partial class App : Application
    {
    }
}
