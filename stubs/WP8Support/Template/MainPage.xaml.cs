// A plain stand-in of the Unity WP8 player package's project template, not the package.
using Microsoft.Phone.Controls;

namespace UNITY_TEMPLATE_NS
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
