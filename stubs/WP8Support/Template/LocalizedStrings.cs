// A plain stand-in of the Unity WP8 player package's project template, not the package.
namespace UNITY_TEMPLATE_NS
{
    public class LocalizedStrings
    {
        private static readonly Resources.AppResources localizedResources = new Resources.AppResources();

        public Resources.AppResources LocalizedResources
        {
            get { return localizedResources; }
        }
    }
}
