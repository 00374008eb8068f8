namespace ManagedInterfaces
{
    /// <summary>
    /// A category of the local movies and entertainment files (e.g. "Movies", "TV series" or a
    /// genre under them).
    /// </summary>
    public class MaeCategoryInfo
    {
        public MaeCategoryInfo()
        {
        }

        public MaeCategoryInfo(string name, bool isMainCategory)
        {
            Name = name;
            IsMainCategory = isMainCategory;
        }

        public string Name { get; set; }

        /// <summary>
        /// A top-level category; otherwise a sub-category.
        /// </summary>
        public bool IsMainCategory { get; set; }
    }
}
