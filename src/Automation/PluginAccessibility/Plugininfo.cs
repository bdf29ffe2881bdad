namespace Automation.PluginAccessibility
{
    /// <summary>
    /// This structure is used to hold plugin related information
    /// </summary>
    public struct Plugininfo
    {
        /// <summary>
        /// As a struct, this is copied on assignment and on passing, so edits to a copy stay local.
        /// </summary>
        public int execWait;

        public string processId;

        public int SearchX;

        public int SearchY;

        public int ParentTop;

        public int ParentLeft;

        public string FolderPath;
    }
}
