// Stands in for the kernel's movie autotagger (movie and TV episode tags from an online movie
// database). It answers from a local catalogue file instead, <catalog>/movies.xml, a list of
// MovieEntry elements; no service is contacted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using IxroVex;
using ManagedInterfaces;
using MOP;

namespace Autotaggers
{
    public class MovieAutotaggerStandIn : IMovieAutotagger
    {
        /// <summary>
        /// One movie of the catalogue file.
        /// </summary>
        public class MovieEntry
        {
            [XmlAttribute] public string Id { get; set; }
            [XmlAttribute] public string Title { get; set; }
            [XmlAttribute] public string Year { get; set; }
            [XmlAttribute] public string Genre { get; set; }
            [XmlAttribute] public bool IsTVSeries { get; set; }
            public string Description { get; set; }
            public string CoverUrl { get; set; }
        }

        private readonly string catalogFile;

        public MovieAutotaggerStandIn(string catalogFolder)
        {
            catalogFile = Path.Combine(catalogFolder, "movies.xml");
        }

        private List<MovieEntry> load()
        {
            if (!File.Exists(catalogFile))
                return new List<MovieEntry>();
            using (var stream = File.OpenRead(catalogFile))
                return (List<MovieEntry>)new XmlSerializer(typeof(List<MovieEntry>)).Deserialize(stream);
        }

        /// <summary>
        /// Movies (or series) whose title contains the searched title, exact matches first;
        /// only id, title and year are filled, as in the database's search answer.
        /// </summary>
        public MovieTagsList getMovieTags(MovieAutotaggingSearchInput searchInput)
        {
            var list = new MovieTagsList();
            if (searchInput == null || string.IsNullOrWhiteSpace(searchInput.Title))
                return list;
            string title = searchInput.Title.Trim();
            foreach (var entry in load()
                .Where(e => e.IsTVSeries == searchInput.IsTVSeries && e.Title != null && e.Title.IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(e => string.Equals(e.Title, title, StringComparison.OrdinalIgnoreCase) ? 0 : 1))
            {
                list.Add(new MovieTagsViewModel { Id = entry.Id, Title = entry.Title, Year = entry.Year });
            }
            return list;
        }

        /// <summary>
        /// Fills genre, description and cover of a found movie; false when the id is unknown.
        /// </summary>
        public bool getFullMovieTags(MovieTagsViewModel tags)
        {
            var entry = tags == null ? null : load().FirstOrDefault(e => e.Id == tags.Id);
            if (entry == null)
                return false;
            tags.Title = entry.Title;
            tags.Year = entry.Year;
            tags.Genre = entry.Genre;
            tags.Description = entry.Description;
            tags.CoverUrl = entry.CoverUrl;
            tags.HasFullTags = true;
            return true;
        }
    }
}
