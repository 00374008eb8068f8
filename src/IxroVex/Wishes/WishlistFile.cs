using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Wishlist;

namespace IxroVex.Wishes
{
    /// <summary>
    /// A wishlist exported to a file (extension .a1wish): an XML document
    /// &lt;wishlist name="..."&gt; with one &lt;wish kind="artist|album|compilation|track" uid="..."
    /// artist="..." title="..."/&gt; per wish.
    /// </summary>
    public static class WishlistFile
    {
        public const string Extension = ".a1wish";

        public static void Save(string filePath, string wishlistName, IEnumerable<BaseWish> wishes)
        {
            var doc = new XDocument(new XElement("wishlist",
                new XAttribute("name", wishlistName ?? string.Empty),
                (wishes ?? Enumerable.Empty<BaseWish>()).Where(w => w != null).Select(w =>
                {
                    var data = WishesBusinessLogic.toServerWish(w);
                    return new XElement("wish",
                        new XAttribute("kind", data["kind"]),
                        new XAttribute("uid", data["uid"] ?? string.Empty),
                        new XAttribute("artist", w.Artist ?? string.Empty),
                        new XAttribute("title", w.Title ?? string.Empty));
                })));
            doc.Save(filePath);
        }

        /// <summary>
        /// Only the name is read; null when the file is missing or not a wishlist file.
        /// </summary>
        public static string ReadName(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    return null;
                var root = XDocument.Load(filePath).Root;
                return root != null && root.Name.LocalName == "wishlist" ? (string)root.Attribute("name") : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The wishes of the file; empty when it cannot be read.
        /// </summary>
        public static List<BaseWish> ReadWishes(string filePath)
        {
            var result = new List<BaseWish>();
            try
            {
                var root = XDocument.Load(filePath).Root;
                if (root == null)
                    return result;
                foreach (var e in root.Elements("wish"))
                {
                    string kind = (string)e.Attribute("kind"), uid = (string)e.Attribute("uid");
                    string artist = (string)e.Attribute("artist"), title = (string)e.Attribute("title");
                    switch (kind)
                    {
                        case "artist": result.Add(new ArtistWish(uid, artist)); break;
                        case "album": result.Add(new ArtistAlbumWish(uid, artist, title)); break;
                        case "compilation": result.Add(new CompilationWish(uid, title)); break;
                        case "track": result.Add(new TrackWish(uid, artist, title)); break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
