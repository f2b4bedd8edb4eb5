namespace CALBETOR.Simulators.Client.Resources
{
    /// <summary>
    /// A strongly-typed resource class for Strings.resx, in the form the resource generator writes;
    /// the resource name follows the project's root namespace and the file's folder.
    /// </summary>
    internal class Strings
    {
        private static global::System.Resources.ResourceManager s_ResourceMan;

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (s_ResourceMan == null)
                {
                    s_ResourceMan = new global::System.Resources.ResourceManager("CALBETOR.Simulators.Client.Resources.Strings", typeof(Strings).Assembly);
                }
                return s_ResourceMan;
            }
        }

        internal static string CantChangeSeriesException
        {
            get { return ResourceManager.GetString("CantChangeSeriesException"); }
        }

        internal static string DefaultChannelName
        {
            get { return ResourceManager.GetString("DefaultChannelName"); }
        }

        internal static string DefaultHyperzoneName
        {
            get { return ResourceManager.GetString("DefaultHyperzoneName"); }
        }
    }
}
