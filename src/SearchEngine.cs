namespace BrowserManagerGUI
{
    /// <summary>
    /// A search engine as the service lists it; Id is the value written back to select it.
    /// </summary>
    class SearchEngine
    {
        /// <summary>
        /// The single "not set" engine; pages compare against it by reference.
        /// </summary>
        public static readonly SearchEngine Empty = new SearchEngine(Properties.Resources.SearchEngineNotSetText, "");

        public SearchEngine(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; private set; }

        public string Id { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
