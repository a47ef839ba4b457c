using System.Windows;

namespace DordaTia
{
    public partial class App : Application
    {
    }
}
