using System.Windows;

namespace PelreNix
{
    public partial class App : Application
    {
    }
}
