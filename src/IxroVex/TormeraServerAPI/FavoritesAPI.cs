/*
 * Builds requests to the favorites functionality of the server. Each static method composes a URL
 * path under favorites/, fills a query collection or a body dictionary, and wraps the object
 * returned by the base GET or POST helper in a new FavoritesAPI so that the HandleError override
 * applies. List uids go straight into the path, checked by Debug.Assert only in debug builds. None
 * of these methods calls Request itself.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Web;
using fastJSON;
using BelsaTra.Utils;
using IxroVex.TaskDialogs;

namespace IxroVex.TormeraServerAPI
{
    public class FavoritesAPI : TormeraServerBaseAPI
    {
        /// <summary>
        /// Functionality name sent with every request built by this class.
        /// </summary>
        public const string Functionality = "favorites";

        /// <summary>
        /// Resource tags for requests; MoveAfter sends FavoritesResource in its body instead of the
        /// query.
        /// </summary>
        public const string FavListResource = "FavListResource";
        public const string FavoritesResource = "FavoritesResource";

        public FavoritesAPI(TormeraServerBaseAPI apiBase) : base(apiBase) { }

        public static FavoritesAPI GetFavLists()
        {
            // Parsing an empty string yields an empty, editable collection used here as a query
            // builder.
            var query = HttpUtility.ParseQueryString("");
            query.Add("resource", FavListResource);

            return new FavoritesAPI(GET(Functionality, "favorites/favlists", query));
        }

        public static FavoritesAPI GetFavorites(string favlistUID, bool useResource)
        {
            // In release builds an empty uid is not stopped and yields the path
            // favorites//favorites.
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));

            var query = HttpUtility.ParseQueryString("");
            // Without useResource the request carries no resource tag at all.
            if (useResource)
                query.Add("resource", FavoritesResource);
            return new FavoritesAPI(GET(Functionality, "favorites/" + favlistUID + "/favorites", query));
        }

        public static FavoritesAPI Activate(string favlistUID)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));

            // No body: the action is named by the last path segment.
            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/activate", null, false));
        }
        
        public static FavoritesAPI Delete(string favlistUID)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));

            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/delete", null, false));
        }

        public static FavoritesAPI Rename(string favlistUID, string newName)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));

            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {"name", newName}
            };

            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/rename", objData, false));
        }

        /// <summary>
        /// Scope for Remove: the given UIDs only, those plus all others, or all others but not
        /// those.
        /// </summary>
        public enum TargetModifiers
        {
            specified,
            specifiedAndAllOthers,
            allOthersButNotSpecified
        }

        public static FavoritesAPI New(string name, int colorIndex)
        {
            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {
                    "name", name
                },
                {
                    "colorIndex", colorIndex
                }
            };

            // No uid in the path; the name and colorIndex travel in the body.
            return new FavoritesAPI(POST(Functionality, "favorites/new", objData, false));
        }

        public static FavoritesAPI Add(string favlistUID, params string[] favoriteUIDs)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));
            // params lets callers pass UIDs inline; at least one is expected.
            Debug.Assert(favoriteUIDs != null && favoriteUIDs.Length > 0);

            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {
                    "favoriteUIDs", favoriteUIDs
                }
            };

            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/favorites/add", objData, false));
        }

        /// <summary>
        /// Optional parameters precede the params array, so passing UIDs positionally requires
        /// giving targetModifier and includeSiblingStreams first, or using a named favoriteUIDs
        /// argument.
        /// </summary>
        public static FavoritesAPI Remove(string favlistUID, TargetModifiers targetModifier = TargetModifiers.specified, bool includeSiblingStreams = false, params string[] favoriteUIDs)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));
            Debug.Assert(favoriteUIDs != null && favoriteUIDs.Length > 0);

            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {
                    "favoriteUIDs", favoriteUIDs
                },
                {
                    "targetModifier", targetModifier
                },
                {
                    "includeSiblingStreams", includeSiblingStreams
                }
            };

            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/favorites/remove", objData, false));
        }

        public static FavoritesAPI SetColor(string favlistUID, int colorIndex)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));
            
            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {
                    "colorIndex", colorIndex
                }
            };

            return new FavoritesAPI(POST(Functionality, "favorites/" + favlistUID + "/setColor", objData, false));
        }

        /// <summary>
        /// Shows the server's description in an error dialog for a few numbered bad-request errors,
        /// then continues to base handling in every case.
        /// </summary>
        protected override void HandleError(Uri requestUrl)
        {
            if (Error.Exception is WebException)
            {
                // Qualifies only for web exceptions with status 400 and a non-empty description;
                // numbers 4, 5, 6 and 25 get the dialog, any other number only the base handling.
                if (Error.HttpStatusCode == HttpStatusCode.BadRequest && !String.IsNullOrEmpty(Error.Description))
                {
                    switch (Error.ErrorNumber)
                    {
                        case 4:
                        case 5:
                        case 6:
                        case 25:
                            // BeginInvoke queues the dialog for the UI thread and returns at once;
                            // the lambda reads Error.Description when it runs, not when it is
                            // queued.
                            UIDispatcher.BeginInvoke((Action)(() => TaskDialog.Show(new Common.MainInstructionAndContent(Error.Description), TaskDialogCommonButtons.Close, TaskDialogIcon.Error)));
                            break;
                    }
                }
            }

            base.HandleError(requestUrl);
        }
        
        /// <summary>
        /// conceptClass becomes a path segment, so the same call moves items of different kinds
        /// within a list.
        /// </summary>
        public static FavoritesAPI MoveAfter(string favlistUID, string conceptClass, int predecessorItemId, int[] itemIds)
        {
            Debug.Assert(!String.IsNullOrEmpty(favlistUID));
            
            var objData = new System.Collections.Generic.Dictionary<string, object>
            {
                {
                    "resource", FavoritesResource
                },
                {
                    "itemIDs", itemIds
                }
            };

            // -1 means no predecessor and leaves the key out of the body: predecessorItemId -1
            // with itemIds {7, 9} sends only resource and itemIDs.
            if (predecessorItemId != -1)
                objData.Add("predecessorItemID", predecessorItemId);

            var urlPath = "favorites/" + favlistUID + "/" + conceptClass + "/moveAfter";

            return new FavoritesAPI(POST(Functionality, urlPath, objData, false));
        }

    }
}
