// A plain stand-in of the Unity WP8 player package's project template, not the package.
using System.Windows;

namespace UNITY_TEMPLATE_NS
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
