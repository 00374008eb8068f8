/*
 * Stores link descriptions in a plain Dictionary keyed by clipUID. Single-item add and remove
 * return a bool, turning a duplicate or null key into false instead of an exception. The list
 * overloads call the single-item versions in turn and return true whatever those results were.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Capture
{
    public class DownloadingQueueLinksStorage
    {
        public bool HasItems => linksStorage.Count > 0;

        Dictionary<string, LinkDescription> linksStorage = new Dictionary<string, LinkDescription>();
        public DownloadingQueueLinksStorage()
        {

        }

        public bool AddToStorage(List<LinkDescription> linksDescription)
        {
            foreach (var item in linksDescription)
            {
                AddToStorage(item);
            }
            return true;
        }

        public bool AddToStorage(LinkDescription linkDescription)
        {
            try
            {
                // Dictionary.Add throws ArgumentException for a clipUID already stored, so the
                // first description for a clip is kept and a repeat returns false.
                linksStorage.Add(linkDescription.clipUID, linkDescription);
                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }


        public bool RemoveFromStorage(List<LinkDescription> linksDescription)
        {
            foreach (var item in linksDescription)
            {
                RemoveFromStorage(item.clipUID);
            }
            return true;
        }

        public bool RemoveFromStorage(string clipUid)
        {
            try
            {
                // Returns false when the clip is not stored or the key is null.
                return linksStorage.Remove(clipUid);
            }
            catch (ArgumentNullException)
            {
                return false;
            }
        }

        public LinkDescription GetFromStorage(string clipUid)
        {
            LinkDescription linkDescription = null;
            try
            {
                // A missing clip or a null key yields null rather than an exception.
                linksStorage.TryGetValue(clipUid, out linkDescription);
                return linkDescription;
            }
            catch(ArgumentNullException)
            {
                return linkDescription;
            }
            catch (KeyNotFoundException) 
            {
                return linkDescription;
            }

        }

        public void CleanStorage() 
        {
            linksStorage.Clear();
        }
    }
}
