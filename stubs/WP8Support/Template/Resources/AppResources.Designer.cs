// A plain stand-in of the Unity WP8 player package's project template, not the package.
using System.Resources;

namespace UNITY_TEMPLATE_NS.Resources
{
    public class AppResources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("UNITY_TEMPLATE_NS.Resources.AppResources", typeof(AppResources).Assembly);

        public static string ApplicationTitle
        {
            get { return resourceManager.GetString("ApplicationTitle"); }
        }
    }
}
