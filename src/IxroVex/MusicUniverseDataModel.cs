using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// The Music Universe map: it owns the sections (artists, tracks, genres), the map search and
    /// the debug panel, loads the map data file and keeps the zoom and the position of the map.
    /// Item positions are normalized (0..1); ViewportRectangle is the whole map in canvas pixels,
    /// that is VisibleWidth x VisibleHeight times Zoom, moved by its Left/Top offset.
    /// The data file holds "[artists]", "[tracks]" and "[genres]" sections with one item a line
    /// in the formats of the item classes' LoadFromText; empty lines and lines starting with '#'
    /// are skipped, a line that does not parse is logged and skipped.
    /// </summary>
    public class MusicUniverseDataModel : BindableObject
    {
        public const string DEFAULT_DATA_FILE_NAME = "MusicUniverse.dat";
        public const double MIN_ZOOM = 1.0;
        public const double MAX_ZOOM = 1000.0;

        public MusicUniverseDataModel()
        {
            DebugDataModel = new MUDebugDataModel(this);
            ArtistsSectionDataModel = new MUSectionDataModel(this);
            TracksSectionDataModel = new MUSectionDataModel(this);
            GenresSectionDataModel = new MUGenreSectionDataModel(this);
            SearchDataModel = new MUSearchDataModel(this);
            DebugDataModel.DataFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_DATA_FILE_NAME);
        }

        #region sections
        public MUDebugDataModel DebugDataModel { get; private set; }
        public MUSectionDataModel ArtistsSectionDataModel { get; private set; }
        public MUSectionDataModel TracksSectionDataModel { get; private set; }
        public MUGenreSectionDataModel GenresSectionDataModel { get; private set; }
        public MUSearchDataModel SearchDataModel { get; private set; }

        /// <summary>
        /// The view drawing the map; kept by the debug panel, which also calls it.
        /// </summary>
        public IMusicUniverseViewPort ViewPort
        {
            get { return DebugDataModel.ViewPort; }
            set { DebugDataModel.ViewPort = value; }
        }

        private bool isLoaded;
        public bool IsLoaded
        {
            get { return isLoaded; }
            private set { SetAndNotify(ref isLoaded, value, "IsLoaded"); }
        }
        #endregion

        #region view state
        private double zoom = MIN_ZOOM;
        public double Zoom
        {
            get { return zoom; }
            private set { SetAndNotify(ref zoom, value, "Zoom"); }
        }

        /// <summary>
        /// Shifts all visibility thresholds between the "less" (-10) and the "more" (+10) tables;
        /// 0 uses the middle tables as they are.
        /// </summary>
        private int visibilityFactor;
        public int VisibilityFactor
        {
            get { return visibilityFactor; }
            set
            {
                int clamped = Math.Max(-10, Math.Min(10, value));
                if (SetAndNotify(ref visibilityFactor, clamped, "VisibilityFactor"))
                    ViewPort?.FilterChanged();
            }
        }

        public double VisibleWidth { get; private set; }
        public double VisibleHeight { get; private set; }

        private Rect viewportRectangle = new Rect(0, 0, 0, 0);
        public Rect ViewportRectangle
        {
            get { return viewportRectangle; }
            private set { SetAndNotify(ref viewportRectangle, value, "ViewportRectangle"); }
        }

        /// <summary>
        /// The visible part of the map in normalized coordinates.
        /// </summary>
        public double MinXoffset { get { return ViewportRectangle.Width > 0 ? -ViewportRectangle.Left / ViewportRectangle.Width : 0; } }
        public double MaxXoffset { get { return ViewportRectangle.Width > 0 ? (VisibleWidth - ViewportRectangle.Left) / ViewportRectangle.Width : 1; } }
        public double MinYoffset { get { return ViewportRectangle.Height > 0 ? -ViewportRectangle.Top / ViewportRectangle.Height : 0; } }
        public double MaxYoffset { get { return ViewportRectangle.Height > 0 ? (VisibleHeight - ViewportRectangle.Top) / ViewportRectangle.Height : 1; } }

        private MusicUniverseBaseItem selectedItem;
        public MusicUniverseBaseItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                var old = selectedItem;
                if (SetAndNotify(ref selectedItem, value, "SelectedItem"))
                {
                    if (old != null) old.IsSelected = false;
                    if (value != null) value.IsSelected = true;
                    if (DebugDataModel.FilterArtist)
                        ViewPort?.FilterChanged();
                }
            }
        }

        /// <summary>
        /// Called by the view when its size changes; the zoom and the map centre are kept.
        /// </summary>
        public void SetVisibleSize(double width, double height)
        {
            if (width <= 0 || height <= 0)
                return;

            Point centre = VisibleWidth > 0 ? ToMapPoint(new Point(VisibleWidth / 2, VisibleHeight / 2)) : new Point(0.5, 0.5);
            VisibleWidth = width;
            VisibleHeight = height;
            placeMap(centre, Zoom);
            GenresSectionDataModel.ViewportSizeChanged();
        }

        /// <summary>
        /// Normalized map point under the given canvas point.
        /// </summary>
        public Point ToMapPoint(Point canvasPoint)
        {
            if (ViewportRectangle.Width <= 0 || ViewportRectangle.Height <= 0)
                return new Point(0.5, 0.5);
            return new Point((canvasPoint.X - ViewportRectangle.Left) / ViewportRectangle.Width,
                             (canvasPoint.Y - ViewportRectangle.Top) / ViewportRectangle.Height);
        }

        /// <summary>
        /// Zooms by the factor keeping the map point under canvasPoint where it is.
        /// </summary>
        public void ZoomAt(double factor, Point canvasPoint)
        {
            if (factor <= 0 || VisibleWidth <= 0)
                return;
            double newZoom = Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, Zoom * factor));
            Point mapPoint = ToMapPoint(canvasPoint);
            double width = VisibleWidth * newZoom;
            double height = VisibleHeight * newZoom;
            setViewport(new Rect(canvasPoint.X - mapPoint.X * width, canvasPoint.Y - mapPoint.Y * height, width, height), newZoom);
        }

        /// <summary>
        /// Moves the map by the given canvas distance.
        /// </summary>
        public void MoveBy(double dx, double dy)
        {
            Rect r = ViewportRectangle;
            setViewport(new Rect(r.Left + dx, r.Top + dy, r.Width, r.Height), Zoom);
        }

        /// <summary>
        /// Centres the map on the item at the given zoom (a zoom of 0 or less keeps the current
        /// one) and selects it.
        /// </summary>
        public void MoveItemToCenter(MusicUniverseBaseItem item, double newZoom)
        {
            if (item == null)
                return;
            double z = newZoom > 0 ? Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, newZoom)) : Zoom;
            placeMap(item.Position, z);
            SelectedItem = item;
            ViewPort?.FilterChanged();
        }

        /// <summary>
        /// The smallest zoom of the table at which the item reaches the threshold at position
        /// importanceIndex of the table (0: drawn with its label). Between two table rows the
        /// zoom is interpolated linearly in 1/zoom, as MUSectionDataModel interpolates the
        /// thresholds. An item above the threshold at the lowest zoom gives that zoom (1 for the
        /// default tables); one that never reaches it gives the highest zoom of the table.
        /// </summary>
        public double CalculateZoomValue(List<MUAlgorithmSuportingPoints> supportingPoints, MusicUniverseBaseItem item, int importanceIndex)
        {
            if (supportingPoints == null || supportingPoints.Count == 0 || item == null)
                return MIN_ZOOM;

            var rows = supportingPoints.Where(sp => sp.ImportanceList.Count > importanceIndex).OrderBy(sp => sp.ZoomLevel).ToList();
            if (rows.Count == 0)
                return MIN_ZOOM;

            if (item.Visability >= rows[0].ImportanceList[importanceIndex].Value)
                return rows[0].ZoomLevel;

            for (int i = 1; i < rows.Count; i++)
            {
                double tLow = rows[i - 1].ImportanceList[importanceIndex].Value;
                double tHigh = rows[i].ImportanceList[importanceIndex].Value;
                if (item.Visability >= tHigh)
                {
                    // Threshold falls from tLow to tHigh while 1/zoom falls from 1/zLow to 1/zHigh.
                    double w = (tLow - tHigh) != 0 ? (tLow - item.Visability) / (tLow - tHigh) : 1.0;
                    double invZoom = 1.0 / rows[i - 1].ZoomLevel + w * (1.0 / rows[i].ZoomLevel - 1.0 / rows[i - 1].ZoomLevel);
                    return invZoom > 0 ? 1.0 / invZoom : rows[i].ZoomLevel;
                }
            }
            return rows[rows.Count - 1].ZoomLevel;
        }

        private void placeMap(Point mapCentre, double newZoom)
        {
            double width = VisibleWidth * newZoom;
            double height = VisibleHeight * newZoom;
            setViewport(new Rect(VisibleWidth / 2 - mapCentre.X * width, VisibleHeight / 2 - mapCentre.Y * height, width, height), newZoom);
        }

        private void setViewport(Rect rect, double newZoom)
        {
            bool zoomChanged = newZoom != Zoom;
            ViewportRectangle = rect;
            Zoom = newZoom;
            Notify("MinXoffset");
            Notify("MaxXoffset");
            Notify("MinYoffset");
            Notify("MaxYoffset");
            if (zoomChanged)
                GenresSectionDataModel.ZoomChanged();
            GenresSectionDataModel.ViewportPositionChanged();
        }

        /// <summary>
        /// Back to the whole map at zoom 1 with nothing selected.
        /// </summary>
        public void Reset()
        {
            SelectedItem = null;
            placeMap(new Point(0.5, 0.5), MIN_ZOOM);
            GenresSectionDataModel.ZoomChanged();
            ViewPort?.ViewLoaded();
        }
        #endregion

        #region data
        /// <summary>
        /// The items the view draws now: artists and tracks chosen by their sections (each only if
        /// shown in the debug panel); genres are drawn by the genre layer.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay()
        {
            var items = new List<MusicUniverseBaseItem>();
            if (DebugDataModel.IsShowArtists)
                items.AddRange(ArtistsSectionDataModel.GetItemsToDisplay());
            if (DebugDataModel.IsShowTracks)
                items.AddRange(TracksSectionDataModel.GetItemsToDisplay());
            DebugDataModel.VisiblElements = items.Count;
            return items;
        }

        /// <summary>
        /// Loads the map data. A null path reloads the file loaded last (so switching artists or
        /// tracks on or off in the debug panel takes effect); isNewFile also resets the view.
        /// Returns false when the file does not exist or cannot be read, leaving the map as it was.
        /// </summary>
        public bool LoadDataFile(string filePath, bool isNewFile)
        {
            string path = filePath ?? DebugDataModel.DataFilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                DebugDataModel.UpdateLog("Music Universe data file not found: " + path);
                return false;
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                DebugDataModel.UpdateLog("Music Universe data file could not be read: " + ex.Message);
                return false;
            }

            var artists = new List<MusicUniverseBaseItem>();
            var tracks = new List<MusicUniverseBaseItem>();
            var genres = new List<MusicUniverseBaseItem>();
            string section = "artists";
            int nextId = 1;
            int lineNumber = 0;
            foreach (string rawLine in lines)
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim().ToLowerInvariant();
                    continue;
                }

                try
                {
                    switch (section)
                    {
                        case "artists":
                            if (DebugDataModel.IsShowArtists)
                                artists.Add(MusicUniverseArtistItemData.LoadFromText(line, this, nextId++));
                            break;
                        case "tracks":
                            if (DebugDataModel.IsShowTracks)
                                tracks.Add(MusicUniverseTrackItemData.LoadFromText(line, this, nextId++));
                            break;
                        case "genres":
                            genres.Add(MusicUniverseGenreItemData.LoadFromText(line, this, nextId++));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    DebugDataModel.UpdateLog(string.Format("line {0} skipped: {1}", lineNumber, ex.Message));
                }
            }

            DebugDataModel.DataFilePath = path;
            ArtistsSectionDataModel.Init(artists);
            TracksSectionDataModel.Init(tracks);
            GenresSectionDataModel.Init(genres);

            DebugDataModel.ArtistCnt = artists.Count;
            DebugDataModel.TrackCnt = tracks.Count;
            DebugDataModel.GenreCnt = genres.Count;

            if (isNewFile)
            {
                SelectedItem = null;
                if (VisibleWidth > 0)
                    placeMap(new Point(0.5, 0.5), MIN_ZOOM);
            }
            GenresSectionDataModel.ZoomChanged();
            IsLoaded = true;
            Logger.Instance().WriteLog(LogLevels.Info, string.Format("Music Universe loaded from {0}: {1} artists, {2} tracks, {3} genres", path, artists.Count, tracks.Count, genres.Count));
            return true;
        }
        #endregion
    }
}
