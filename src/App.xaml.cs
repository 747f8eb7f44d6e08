using System.Windows;

namespace UseUwpApiWPF
{
    public partial class App : Application
    {
    }
}
