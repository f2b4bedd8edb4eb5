namespace CALBETOR.DeviceCommunicationLibrary
{
   /// <summary>
    /// This is currently unsupported but is left in place for expansion
    /// </summary>
    public enum PropertyVisibility
    {
        /// <summary>
        /// Intended display level for a property.
        /// </summary>
        Basic, Advanced, Hidden
    }
}
