namespace DordaLor.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Resources.resx
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ( resourceMan == null )
                    resourceMan = new System.Resources.ResourceManager("DordaLor.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap File_Box
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("File_Box"); }
        }
    }
}
