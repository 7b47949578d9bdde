using System.Resources;

namespace PixelScope.Properties
{
    /// <summary>
    /// The program's own resources (the pictures its dialogs and windows show), read from
    /// Resources.resx beside this file.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager("PixelScope.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }
    }
}
