/*
 * Chooses which music items to draw for the parent's current zoom and viewport, in one of two
 * modes picked by UseFixedGroups. In fixed-group mode, items inside the viewport limits are sorted
 * by visibility and poured into two fixed-capacity groups. In algorithm mode, tables of supporting
 * points are blended by the parent's VisibilityFactor and interpolated by zoom. The result gives
 * visibility bands and size thresholds; the items are walked band by band and each one that is
 * kept gets an ItemSize. Init supplies the items: it keeps a visibility-sorted copy and loads the
 * limits helper that the display queries read. Editable text properties mirror the group sizes and
 * the mid tables. The two commands parse that text back, log parse errors and ask the parent's
 * viewport to refilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ManagedInterfaces;
using BelsaTra.Utils;
using static IxroVex.MusicUniverseDataModel;

namespace IxroVex
{
    public class MUSectionDataModel : BindableObject
    {
        /// <summary>
        /// Separates the values in FixedAmountItemsTextFormat and CurrentImportanceForFixedItems.
        /// It is static and writable, so changing it changes both how the group text is parsed and
        /// how it is rebuilt.
        /// </summary>
        public static char ITEM_SEPARATOR = ';';

        /// <summary>
        /// Like the other notifying properties here, the setter raises its change notification only
        /// when the new value differs from the stored one.
        /// </summary>
        public bool ShowFixedGroup
        {
            get => _showFixedGroup;
            set
            {
                if (value != _showFixedGroup)
                {
                    _showFixedGroup = value;
                    Notify("ShowFixedGroup");
                }
            }
        }
        public int MaxItemsPerGroup
        {
            get => _maxItemsPerGroup;
            set
            {
                if (value != _maxItemsPerGroup)
                {
                    _maxItemsPerGroup = value;
                    Notify("MaxItemsPerGroup");
                }
            }
        }
        public bool UseFixedGroups
        {
            get => _useFixedGroups;
            set
            {
                if (value != _useFixedGroups)
                {
                    _useFixedGroups = value;
                    Notify("UseFixedGroups");
                    // UseAlgotitmhGroups is computed from this flag and has no setter, so its
                    // change must be announced from here or bindings to it would go stale.
                    Notify("UseAlgotitmhGroups");
                }
            }
        }

        public bool UseAlgotitmhGroups => !UseFixedGroups;

        public int ItemsBetweenLimits { get; set; }
        
        public MusicUniverseDataModel Parent { get; private set; }
        
        // --------------------------------

        public List<MUAlgorithmSuportingPoints> SuportingPointsListForItemsize => _suportingPointsListForItemsize;
        /// <summary>
        /// Both getters hand out the live field. UpdateAlgDataForList replaces that field with a
        /// new list after a successful parse, so a reference taken earlier keeps pointing at the
        /// previous table.
        /// </summary>
        public List<MUAlgorithmSuportingPoints> SuportingPointsListForItemVisibility => _suportingPointsListForItemVisibility;

        /// <summary>
        /// Rebuilt by Update_CurrentTextImportanceForFixedItems as the zoom followed by each fixed
        /// group's smallest visibility.
        /// </summary>
        public string CurrentImportanceForFixedItems
        {
            get => _currentImportanceForFixedItems;
            set
            {
                if (value != _currentImportanceForFixedItems)
                {
                    _currentImportanceForFixedItems = value;
                    Notify("CurrentImportanceForFixedItems");
                }
            }
        }

        /// <summary>
        /// Editable text of the fixed group capacities, one integer per group joined by
        /// ITEM_SEPARATOR, for example "2;2". UpdateFixedGroupsValues parses it back.
        /// </summary>
        public string FixedAmountItemsTextFormat
        {
            get => _fixedAmountItemsTextFormat;
            set
            {
                if (value != _fixedAmountItemsTextFormat)
                {
                    _fixedAmountItemsTextFormat = value;
                    Notify("FixedAmountItemsTextFormat");
                }
            }
        }

        public ICommand CmdSetFixedAmountItems
        {
            get
            {
                // The handler is created on first access and cached, so every binding gets the
                // same command instance.
                return _cmdSetFixedAmountItems ?? (_cmdSetFixedAmountItems = new CommandHandler(() =>
                       {
                           Action_UpdateFixedAmountItems();
                       },
                       true));
            }
        }

        /// <summary>
        /// Runs Action_UpdateAlgData, which reparses AlgDataTextFormat into the mid item-size and
        /// mid visibility tables.
        /// </summary>
        public ICommand CmdAlgFixedAmountItems
        {
            get
            {
                return _cmdSetAlgAmountItems ?? (_cmdSetAlgAmountItems = new CommandHandler(() =>
                       {
                           Action_UpdateAlgData();
                       },
                       true));
            }
        }

        /// <summary>
        /// Holds the item-size rows one per line, then an empty line, then the visibility rows.
        /// UpdateAlgData depends on that empty line to tell the two tables apart.
        /// </summary>
        public string AlgDataTextFormat
        {
            get => _algDataTextFormat;
            set
            {
                if (value != _algDataTextFormat)
                {
                    _algDataTextFormat = value;
                    Notify("AlgDataTextFormat");
                }
            }
        }

        /// <summary>
        /// Returns the visibility-sorted copy built in Init, or an empty list before Init has run.
        /// </summary>
        public List<MusicUniverseBaseItem> SearchSource => _originalSourceList;
        // ------------------------

        private int _maxItemsPerGroup;
        private bool _useFixedGroups;
        /// <summary>
        /// Built over Parent and loaded with the source items in Init; it answers the queries for
        /// items inside the parent's X and Y offset limits.
        /// </summary>
        private MusicUniverseLimitsDataHelper _limitsDataHelper;
        /// <summary>
        /// Group order matters: GetItemsToDisplay_FixedGroups fills index 0 first with the most
        /// visible items, and the value at position j of the group text maps to index j.
        /// </summary>
        private List<MusicUniverseItemSizeGroup> _fixedGroupsItemsize;

        /// <summary>
        /// Each table exists as mid, Less and More. Only the mid tables can be edited through text;
        /// InterpolateSupportingPoints blends in Less or More depending on the sign of the parent's
        /// VisibilityFactor.
        /// </summary>
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsize;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsizeLess;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsizeMore;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibility;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibilityLess;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibilityMore;

        private string _currentImportanceForFixedItems;
        private string _fixedAmountItemsTextFormat;
        private ICommand _cmdSetFixedAmountItems;
        private ICommand _cmdSetAlgAmountItems;

        private string _algDataTextFormat;
        private bool _showFixedGroup = true;
        /// <summary>
        /// Shared by every sort and binary search here. The code reads sorted lists as descending
        /// by Visability: index 0 is the most visible item and the last index the least visible.
        /// </summary>
        private static MusicItemComparerByVisibility visibilityComparer = new MusicItemComparerByVisibility();

        /// <summary>
        /// Starts empty so SearchSource and GetVisibleItems have a list to work on before Init is
        /// called.
        /// </summary>
        private List<MusicUniverseBaseItem> _originalSourceList = new List<MusicUniverseBaseItem>();
        
        public MUSectionDataModel(MusicUniverseDataModel parent)
        {
            Parent = parent;

            _limitsDataHelper = new MusicUniverseLimitsDataHelper(Parent);

            _suportingPointsListForItemsize = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibility = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemsizeLess = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibilityLess = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemsizeMore = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibilityMore = new List<MUAlgorithmSuportingPoints>();

            // Two groups, each with room for two elements, with the picture group first and the
            // points group second. UpdateFixedGroupsValues requires exactly two values to match
            // them.
            _fixedGroupsItemsize = new List<MusicUniverseItemSizeGroup>
            {
                new MusicUniverseItemSizeGroup(2, MusicUniverseItemVisibility.picture, null),
                new MusicUniverseItemSizeGroup(2, MusicUniverseItemVisibility.points, null),
            };

            // Seeds the text from the groups, giving "2;2".
            FixedAmountItemsTextFormat = DataItemSize_ListWithValues_ToString();

            //-------------------
            MUAlgorithmSuportingPoints sp1 = new MUAlgorithmSuportingPoints(1,  new Double[] { 0.9, 0.75, 0.65, 0.55, 0.45, 0.35, 0.3, 0.27, 0.2 });
            MUAlgorithmSuportingPoints sp2 = new MUAlgorithmSuportingPoints(10, new Double[] { 0.2, 0.11, 0.08, 0.055, 0.045, 0.038, 0.032, 0.025, 0.02 });
            MUAlgorithmSuportingPoints sp3 = new MUAlgorithmSuportingPoints(100, new Double[] { 0.03, 0.017, 0.01, 0.007, 0.005, 0.0035, 0.0025, 0.0018, 0.001 });
            MUAlgorithmSuportingPoints sp4 = new MUAlgorithmSuportingPoints(1000, new Double[] { 9e-9, 8e-9, 7e-9, 6e-9, 5e-9, 4e-9, 3e-9, 2e-9, 1e-9 });

            // sp1 to sp4 become the mid item-size table (nine thresholds per row) and sp5 to sp11
            // the mid visibility table (two thresholds per row). Rows are keyed by zoom level. The
            // sp6 and sp7 rows sit only 0.01 apart, so the first visibility threshold drops from
            // 1.1 to 0.18 across that narrow zoom band.
            _suportingPointsListForItemsize.Add(sp1);
            _suportingPointsListForItemsize.Add(sp2);
            _suportingPointsListForItemsize.Add(sp3);
            _suportingPointsListForItemsize.Add(sp4);


            MUAlgorithmSuportingPoints sp5 = new MUAlgorithmSuportingPoints(1, new Double[] { 1.1, 0.04 });
            MUAlgorithmSuportingPoints sp6 = new MUAlgorithmSuportingPoints(1.2, new Double[] { 1.1, 0.04});
            MUAlgorithmSuportingPoints sp7 = new MUAlgorithmSuportingPoints(1.21, new Double[] { 0.18, 0.04 });
            MUAlgorithmSuportingPoints sp8 = new MUAlgorithmSuportingPoints(10, new Double[] { 0.022, 0.004 });
            MUAlgorithmSuportingPoints sp9 = new MUAlgorithmSuportingPoints(100, new Double[] { 0.002, 0.0003 });
            MUAlgorithmSuportingPoints sp10 = new MUAlgorithmSuportingPoints(500, new Double[] { 0.00027, 0.00001 });
            MUAlgorithmSuportingPoints sp11 = new MUAlgorithmSuportingPoints(1000, new Double[] { 1e-8, 1e-7 });

            _suportingPointsListForItemVisibility.Add(sp5);
            _suportingPointsListForItemVisibility.Add(sp6);
            _suportingPointsListForItemVisibility.Add(sp7);
            _suportingPointsListForItemVisibility.Add(sp8);
            _suportingPointsListForItemVisibility.Add(sp9);
            _suportingPointsListForItemVisibility.Add(sp10);
            _suportingPointsListForItemVisibility.Add(sp11);

            // The text lists the four size rows, an empty line, then the seven visibility rows,
            // and ends with a newline. Splitting it on NewLine therefore yields a trailing empty
            // string that ends the second block. The Less and More tables never appear in this
            // text.
            AlgDataTextFormat = sp1.ToString() + Environment.NewLine + sp2.ToString() + Environment.NewLine + sp3.ToString() + Environment.NewLine + sp4.ToString() + 
                Environment.NewLine + Environment.NewLine +
                sp5.ToString() + Environment.NewLine + sp6.ToString() + Environment.NewLine + sp7.ToString() + Environment.NewLine + sp8.ToString() + Environment.NewLine + sp9.ToString() + Environment.NewLine + sp10.ToString() + Environment.NewLine + sp11.ToString()+ Environment.NewLine;

            //-------------------

            _maxItemsPerGroup = 1500;
            //----------------

            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(1, new Double[] { 0.9, 0.75, 0.65, 0.55, 0.45, 0.35, 0.3, 0.27, 0.2 }));
            // The Less and More tables repeat the mid zoom levels and row lengths because
            // InterpolateSupportingPoints pairs rows and entries by index, not by zoom.
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(10, new Double[] { 0.3, 0.15, 0.10, 0.06, 0.045, 0.038, 0.032, 0.025, 0.020 }));
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(100, new Double[] { 0.030, 0.017, 0.010, 0.007, 0.005, 0.0035, 0.0025, 0.0018, 0.001 }));
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(1000, new Double[] { 9e-9, 8e-9, 7e-9, 6e-9, 5e-9, 4e-9, 3e-9, 2e-9, 1e-9 }));

            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1, new Double[] { 1.1, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1.2, new Double[] { 1.1, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1.21, new Double[] { 0.25, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(10, new Double[] { 0.026, 0.004 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(100, new Double[] { 0.0024, 0.0003 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(500, new Double[] { 0.00027, 0.00001 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1000, new Double[] { 1e-8, 1e-7 }));

            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(1, new Double[] { 0.9, 0.75, 0.65, 0.55, 0.45, 0.35, 0.3, 0.27, 0.2 }));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(10, new Double[] { 0.2, 0.09, 0.065, 0.045, 0.035, 0.028, 0.022, 0.018, 0.013 }));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(100, new Double[] { 0.03, 0.016, 0.009, 0.006, 0.004, 0.003, 0.0021, 0.0015, 0.0008 }));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(1000, new Double[] { 9e-9, 8e-9, 7e-9, 6e-9, 5e-9, 4e-9, 3e-9, 2e-9, 1e-9 }));
            
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1, new Double[] { 1.1, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1.2, new Double[] { 1.1, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1.21, new Double[] { 0.15, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(10, new Double[] { 0.017, 0.003 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(100, new Double[] { 0.0015, 0.0003 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(500, new Double[] { 0.0002, 0.000001 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1000, new Double[] { 1e-8, 1e-7 }));

            // InterpolateSupportingPoints reads every table as ordered from largest to smallest
            // ZoomLevel, so all six lists are sorted once they are filled, whatever order the rows
            // were added in.
            sortSupportingPointLists();
        }
        /// <summary>
        /// Copies the caller's list so sorting it does not reorder the caller's data. The limits
        /// helper is loaded from the original, unsorted list.
        /// </summary>
        public void Init(List<MusicUniverseBaseItem> source)
        {
            _originalSourceList = new List<MusicUniverseBaseItem>(source);
            _originalSourceList.Sort(visibilityComparer);

            _limitsDataHelper.LoadData(source);
        }
        /// <summary>
        /// For zoom 0.5 and groups whose smallest visibilities are 0.3 and 0.1, the text becomes
        /// "0.500000 : 0.3;0.1". The trailing separator is trimmed off.
        /// </summary>
        public void Update_CurrentTextImportanceForFixedItems()
        {
            String displayString = string.Format("{0:F6} : ", Parent.Zoom);
            foreach (MusicUniverseItemSizeGroup group in _fixedGroupsItemsize)
            {   
                displayString += group.SmallestVisibility;
                displayString += ITEM_SEPARATOR;
            }
            CurrentImportanceForFixedItems = displayString.TrimEnd(ITEM_SEPARATOR);
            // Raised again explicitly so listeners refresh even when the text equals the previous
            // value and the setter skipped notifying.
            Notify("CurrentImportanceForFixedItems");
        }
        private void sortSupportingPointLists()
        {
            _suportingPointsListForItemsize.Sort(MUAlgorithmSuportingPoints.Compare);
            _suportingPointsListForItemVisibility.Sort(MUAlgorithmSuportingPoints.Compare);

            _suportingPointsListForItemsizeLess.Sort(MUAlgorithmSuportingPoints.Compare);
            _suportingPointsListForItemVisibilityLess.Sort(MUAlgorithmSuportingPoints.Compare);

            _suportingPointsListForItemsizeMore.Sort(MUAlgorithmSuportingPoints.Compare);
            _suportingPointsListForItemVisibilityMore.Sort(MUAlgorithmSuportingPoints.Compare);
        }

        /// <summary>
        /// The first block of lines becomes the item-size table, and whatever follows its empty
        /// line becomes the visibility table. If the first block fails, the empty array it returns
        /// makes the second call fail too, so neither table changes. The method returns true in
        /// every case, so Action_UpdateAlgData always refilters.
        /// </summary>
        private Boolean UpdateAlgData()
        {
            String[] splittedText = AlgDataTextFormat.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            splittedText = UpdateAlgDataForList(true, splittedText);
            splittedText = UpdateAlgDataForList(false, splittedText);

            // Sort lists
            sortSupportingPointLists();
            
            return true;
        }

        private string[] UpdateAlgDataForList(bool setForItemSize, string[] lines)
        {
            string errorMessage = "";
            bool errorDetected = false;
            List<MUAlgorithmSuportingPoints> list = new List<MUAlgorithmSuportingPoints>();

            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                {
                    // Keep remaining lines
                    lines = lines.Skip(i + 1).Take(100).ToArray();
                    break;
                }

                MUAlgorithmSuportingPoints a = MUAlgorithmSuportingPoints.LoadFromText(line, out errorMessage);
                if (a != null)
                {
                    list.Add(a);
                }
                else
                {
                    errorDetected = true;
                    break;
                }
            }
            if (list.Count == 0)
            {
                // Also covers text that starts with an empty line, which would otherwise count as
                // an empty but valid table.
                errorMessage = "no supporting points found";
                errorDetected = true;
            }

            if (errorDetected)
            {
                Parent.DebugDataModel.UpdateLog("----!!! ERROR !!!--- Can not parse supporting points. ----!!! ERROR !!!---");
                Parent.DebugDataModel.UpdateLog(errorMessage);
            }
            else
            {
                if(setForItemSize)
                { 
                    _suportingPointsListForItemsize = list;
                }
                else
                {
                    _suportingPointsListForItemVisibility = list;
                }

                return lines;
            }

            return new string[0];
        }

        /// <summary>
        /// Blends the tables, then interpolates by zoom. It returns null only when pointsMid is
        /// empty. If the zoom is at or above the first row's zoom, or at or below the last row's,
        /// that row is returned as is. Otherwise the bracketing pair is interpolated, and the
        /// result is keyed by position j rather than by the mid table's keys.
        /// </summary>
        private MUAlgorithmSuportingPoints InterpolateSupportingPoints(List<MUAlgorithmSuportingPoints> pointsMid, List<MUAlgorithmSuportingPoints> pointsLess, List<MUAlgorithmSuportingPoints> pointsMore)
        {
            MUAlgorithmSuportingPoints retVal = null;

            List<MUAlgorithmSuportingPoints> midList = new List<MUAlgorithmSuportingPoints>();

            // 1) Compose mid interpolation lists
            for (int i = 0; i < pointsMid.Count; i++)
            {
                MUAlgorithmSuportingPoints mid = pointsMid[i];
                MUAlgorithmSuportingPoints combined = new MUAlgorithmSuportingPoints();
                // Rows and importance entries are paired purely by index. A row or entry that the
                // Less or More table lacks (after a text edit of the mid table) keeps the mid value.
                List<MUAlgorithmSuportingPoints> loopList = Parent.VisibilityFactor > 0 ? pointsMore : pointsLess;
                MUAlgorithmSuportingPoints loop = i < loopList.Count ? loopList[i] : mid;

                combined.ZoomLevel = mid.ZoomLevel;
                for (int j = 0; j < mid.ImportanceList.Count; j++)
                {
                    KeyValuePair<int, double> og = mid.ImportanceList[j];
                    KeyValuePair<int, double> lp = j < loop.ImportanceList.Count ? loop.ImportanceList[j] : og;

                    // The weights are (10-|f|)/10 for mid and |f|/10 for the chosen table, which
                    // is a weighted average only while |f| is at most 10. With f=-5, a mid value
                    // of 0.2 and a Less value of 0.3 give 0.2*0.5+0.3*0.5=0.25. With f=0 the
                    // result is the mid value exactly.
                    double importance = og.Value * (10 - Math.Abs(Parent.VisibilityFactor)) / 10.0 + lp.Value * Math.Abs(Parent.VisibilityFactor) / 10.0;
                    combined.AddImportance(og.Key, importance);
                }
                midList.Add(combined);
            }

            // 2) Interpolate mid values for main zoom factor
            if (midList != null && midList.Count > 0)
            {
                // First element
                if (Parent.Zoom >= midList[0].ZoomLevel)
                {
                    retVal = midList[0];
                }
                // Last element
                else if (Parent.Zoom <= midList[midList.Count - 1].ZoomLevel)
                {
                    retVal = midList[midList.Count - 1];
                }
                else
                {
                    // The loop does not stop at the first match. At a zoom equal to an inner row's
                    // zoom, both neighbouring pairs match and both yield that row's values, so the
                    // later match simply overwrites the earlier one.
                    for (int i = 0; i < midList.Count - 1; i++)
                    {
                        MUAlgorithmSuportingPoints spFirst = midList[i];
                        MUAlgorithmSuportingPoints spSecond = midList[i + 1];

                        //zoom is in [spSecond.ZoomLevel, spFirst.ZoomLevel]
                        if (Parent.Zoom <= spFirst.ZoomLevel && Parent.Zoom >= spSecond.ZoomLevel)
                        {
                            Parent.DebugDataModel.UpdateLog(string.Format("InterpolateSupportingPoints with lines with zoom [{0} ; {1}]", spSecond.ZoomLevel, spFirst.ZoomLevel));
                            retVal = new MUAlgorithmSuportingPoints();
                            for (int j = 0; j < midList[i].ImportanceList.Count; j++)
                            {
                                double impFirst = spFirst.GetImportance(j);
                                double impSecond = spSecond.GetImportance(j);
                                // The interpolation is linear in 1/zoom. Between rows at zoom 10
                                // (value 0.2) and zoom 1 (value 0.9), a zoom of 2 gives a weight
                                // of (0.1-0.5)/(0.1-1)=0.444 on the zoom-1 value and
                                // (0.5-1)/(0.1-1)=0.556 on the zoom-10 value, so 0.4+0.111=0.511.
                                double interpolatedImportance = ((1.0 / spFirst.ZoomLevel - 1.0 / Parent.Zoom) / (1.0 / spFirst.ZoomLevel - 1.0 / spSecond.ZoomLevel)) * impSecond + ((1.0 / Parent.Zoom - 1.0 / spSecond.ZoomLevel) / (1.0 / spFirst.ZoomLevel - 1.0 / spSecond.ZoomLevel)) * impFirst;

                                retVal.AddImportance(j, interpolatedImportance);
                            }
                        }
                    }
                }
            }
            
            return retVal;
        }
        // ---------------------

        private void Action_UpdateAlgData()
        {
            // First Update list
            if (UpdateAlgData())
            {
                // The viewport may be unset, in which case the new tables only take effect at the
                // next display query.
                if (Parent.ViewPort != null)
                {
                    Parent.ViewPort.FilterChanged();
                }
            }
        }

        /// <summary>
        /// Produces the group capacities in group order, for example "2;2", without a trailing
        /// separator.
        /// </summary>
        private String DataItemSize_ListWithValues_ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (MusicUniverseItemSizeGroup g in _fixedGroupsItemsize)
            {
                sb.Append(g.ElementsInGroup);
                sb.Append(ITEM_SEPARATOR);
            }

            return sb.ToString().TrimEnd(ITEM_SEPARATOR);
        }

        /// <summary>
        /// Group objects are edited in place, so a deep copy is taken first. Values are parsed from
        /// last to first: for "x;5" the second group is set to 5 before "x" fails, and the backup
        /// then restores both groups. Any count other than two values is rejected outright. On
        /// error the text is rewritten from the restored groups.
        /// </summary>
        public void UpdateFixedGroupsValues()
        {
            // Backup old list
            List<MusicUniverseItemSizeGroup> backupItemSizeGroup = _fixedGroupsItemsize.ConvertAll((i) => new MusicUniverseItemSizeGroup(i.ElementsInGroup, i.ItemSize, i.UpdateElemnetNmber));

            // Load new list
            Boolean bErrorDetected = false;
            String[] splitted = FixedAmountItemsTextFormat.Split(ITEM_SEPARATOR);
            if (splitted != null && splitted.Count() == 2)
            {
                for (int j = splitted.Count() - 1; j >= 0; j--)
                {
                    int elements = 0;
                    if (Int32.TryParse(splitted[j], out elements))
                    {
                        _fixedGroupsItemsize[j].ElementsInGroup = elements;
                    }
                    else
                    {
                        bErrorDetected = true;
                        break;
                    }
                }
            }
            else
            {
                bErrorDetected = true;
            }

            // restore old list
            if (bErrorDetected)
            {
                Parent.DebugDataModel.UpdateLog("-= Error:Invalid input for fixedAmountItems, use old values =-");
                _fixedGroupsItemsize = backupItemSizeGroup;
                FixedAmountItemsTextFormat = DataItemSize_ListWithValues_ToString();
            }
        }

        /// <summary>
        /// Refilters even when the input was rejected and the old values were restored.
        /// </summary>
        private void Action_UpdateFixedAmountItems()
        {
            // Update current settings
            UpdateFixedGroupsValues();
            if (Parent.ViewPort != null)
            {
                Parent.ViewPort.FilterChanged();
            }
        }

        public List<MusicUniverseBaseItem> GetVisibleItems(MusicUniverseBaseItem rightItem)
        {
            List<MusicUniverseBaseItem> itemsFromDB = null;

            // The first path narrows the candidates before the limits check. index_max is the last
            // position in the sorted source whose visibility is at least rightItem's, so GetRange
            // takes every item that visible (none when it is -1). GetItemsToDisplay_FixedGroups
            // passes null and always takes the second path, which queries the limits helper and
            // sorts the result.
            if (Parent.Zoom < 2.0 && rightItem != null)
            {
                // get all items to needed (rightItem).visibility
                int index_max = FindFirstGreaterOrEqual_ByVisibility(rightItem, _originalSourceList);

                // perfomance improvement for small amount of items, to find rects for drawing faster
                itemsFromDB = _limitsDataHelper.GetItemsBetweenLimitsFromList(_originalSourceList.GetRange(0,index_max + 1), Parent.MinXoffset, Parent.MaxXoffset, Parent.MinYoffset, Parent.MaxYoffset);
            }
            else
            {
                itemsFromDB = _limitsDataHelper.GetItemsBetweenLimits(Parent.MinXoffset, Parent.MaxXoffset, Parent.MinYoffset, Parent.MaxYoffset);

                // re-sort list
                // sortedByVisibility
                itemsFromDB.Sort(visibilityComparer);
            }

            // Decides by the first element alone and casts every element, so when the first item
            // is a track the list must hold only tracks. Otherwise only the selected artist itself
            // is returned.
            if (Parent.DebugDataModel.FilterArtist && Parent.SelectedItem != null && itemsFromDB.Count > 0 && Parent.SelectedItem is MusicUniverseArtistItemData)
            {
                List<MusicUniverseBaseItem> filteredItems = new List<MusicUniverseBaseItem>();

                if (itemsFromDB[0] is MusicUniverseTrackItemData)
                {                    
                    for (int i = 0; i < itemsFromDB.Count; i++)
                    {
                        if (((MusicUniverseTrackItemData)itemsFromDB[i]).ArtistName.StartsWith(Parent.SelectedItem.Text))
                        {
                            filteredItems.Add(itemsFromDB[i]);
                        }
                    }
                }
                else
                {
                    filteredItems.Add(Parent.SelectedItem);
                }

                return filteredItems;
            }

            return itemsFromDB;
        }

        /// <summary>
        /// In algorithm mode, p2 receives the lowest and p1 the second-lowest threshold of the
        /// blended, zoom-interpolated visibility row. In fixed-group mode both are set to -1.
        /// </summary>
        public void getSmallestPoints(ref double p1, ref double p2)
        {
            if (UseFixedGroups == false)
            {
                MUAlgorithmSuportingPoints supportingPoint = InterpolateSupportingPoints(_suportingPointsListForItemVisibility, _suportingPointsListForItemVisibilityLess, _suportingPointsListForItemVisibilityMore);

                p2 = supportingPoint.GetLowest();
                p1 = supportingPoint.Get2ndLowest();
            }
            else
            {
                p1 = -1;
                p2 = -1;
            }
        }
        /// <summary>
        /// Scans the thresholds in list order and returns the key of the first one below
        /// importance, so the thresholds must descend. With the zoom-1 size row, an importance of
        /// 0.6 first beats 0.55 (the fourth entry), and that entry's key becomes the size. In
        /// fixed-group mode, or when nothing is beaten, the result is small.
        /// </summary>
        public MusicUniverseItemSize getSizeByImportance(double importance, MUAlgorithmSuportingPoints supportingPoint)
        {
            if (UseFixedGroups == false)
            {
                foreach (KeyValuePair<int, double> imp in supportingPoint.ImportanceList)
                {
                    if (importance > imp.Value)
                        return (MusicUniverseItemSize)imp.Key;
                }
            }
            return MusicUniverseItemSize.small;
        }

        public List<MusicUniverseBaseItem> GetItemsToDisplay_ByAlg()
        {
            List<MusicUniverseBaseItem> itemsFromDB = new List<MusicUniverseBaseItem>();
            Parent.DebugDataModel.UpdateLog(string.Format("-----------"));
            HighPerfCounterNET counterNet = new HighPerfCounterNET("GetVisibleItems");
            counterNet.Start();

            MUAlgorithmSuportingPoints supportingPointForVisibility = InterpolateSupportingPoints(_suportingPointsListForItemVisibility, _suportingPointsListForItemVisibilityLess, _suportingPointsListForItemVisibilityMore);
            MUAlgorithmSuportingPoints supportingPointForValues = InterpolateSupportingPoints(_suportingPointsListForItemsize, _suportingPointsListForItemsizeLess, _suportingPointsListForItemsizeMore);
            Logger.Instance().WriteLog(LogLevels.DEBUG, "Sup point data: " + supportingPointForVisibility.ToString());

            // "calling" item
            MusicUniverseBaseItem rightItem = new MusicUniverseBaseItem();
            // A probe item whose visibility is the lowest threshold. It limits GetVisibleItems to
            // items at least that visible, and marks the start position for the band walk.
            rightItem.Visability = supportingPointForVisibility.GetLowest();

            Parent.DebugDataModel.UpdateLog("Use supporting point:");
            Parent.DebugDataModel.UpdateLog(supportingPointForVisibility.ToString());

            itemsFromDB = GetVisibleItems(rightItem);

            counterNet.Stop();
            double minI = 0;
            double maxI = 1;

            if (itemsFromDB != null && itemsFromDB.Count > 0)
            {
                minI = itemsFromDB[itemsFromDB.Count - 1].Visability;
                maxI = itemsFromDB[0].Visability;

                Parent.DebugDataModel.UpdateLog(string.Format("Items between borders: {0}, Importance [{1:F6}, {2:F6}], took {3}",
                    itemsFromDB.Count, minI, maxI, counterNet.TotalMillis()));
            }
            else
            {
                Parent.DebugDataModel.UpdateLog(string.Format("Items between borders: 0"));
            }


            // Use same visibility
            double sp_Less = 0;
            double sp_More = 0;
            int counter = 0;
            List<MusicUniverseBaseItem> retVal = new List<MusicUniverseBaseItem>();

            // first is the last, least visible, position whose visibility is at least the lowest
            // threshold. Moving i downward from there visits more visible items. It is -1 when no
            // such item exists, and then the walk does nothing.
            int first = FindFirstGreaterOrEqual_ByVisibility(rightItem, itemsFromDB);

            if (supportingPointForVisibility != null)
            {
                int i = first;
                // Levels go from the lowest threshold up. Each band spans [this threshold, next
                // higher threshold), and the top band is capped at 1.1. For the zoom-10 row
                // [0.022, 0.004], the bands are 0.004 to below 0.022, then 0.022 to below 1.1.
                // Since the thresholds only rise, once one exceeds the most visible item's value
                // every later band is empty too.
                for (int impLevel = supportingPointForVisibility.ImportanceList.Count - 1; impLevel >= 0; --impLevel)
                {
                    counter = 0;
                    KeyValuePair<int, double> sp = supportingPointForVisibility.ImportanceList[impLevel];
                    sp_More = sp.Value;

                    if (impLevel > 0)
                    {
                        sp = supportingPointForVisibility.ImportanceList[impLevel - 1];
                        sp_Less = sp.Value;
                    }
                    else
                    {
                        sp_Less = 1.1;
                    }

                    if (sp_More > maxI)
                    {
                        break;
                    }

                    while (i >= 0)
                    {
                        MusicUniverseBaseItem item = itemsFromDB[i];

                        // Matching items are written to directly: ItemSize is set on the list's
                        // own objects. A points entry forces the points size; every other entry
                        // sizes the item by its Importance against the interpolated size row.
                        if (item.Visability >= sp_More && item.Visability < sp_Less)
                        {
                            sp = supportingPointForVisibility.ImportanceList[impLevel];
                            if (sp.Key == (int)MusicUniverseItemVisibility.points)
                            {
                                item.ItemSize = MusicUniverseItemSize.points;
                            }
                            else
                            {
                                item.ItemSize = getSizeByImportance(item.Importance, supportingPointForValues);
                            }
                            retVal.Add(item);
                            counter++;
                        }
                        else if (item.Visability >= sp_Less)
                        {
                            // Steps back one position to make up for the skipped decrement, so the
                            // next level begins at the item that ended this band. The clamp keeps
                            // i from passing first when the very first item already lies above the
                            // band.
                            i++;
                            if(i > first)
                            {
                                i = first;
                            }
                            break;
                        }
                        // When a band reaches MaxItemsPerGroup, the walk breaks without stepping.
                        // The next level then passes over the band's remaining items, which lie
                        // below its own threshold.
                        if (counter >= MaxItemsPerGroup)
                            break;
                        i--;
                    }
                }
            }

            // ReSort by Visibility
            retVal.Sort(visibilityComparer);

            Parent.DebugDataModel.UpdateLog(string.Format("----------- size {0}", retVal.Count));

            return retVal;
        }

        /// <summary>
        /// Returns the last index whose visibility is at least the probe's. In [0.9, 0.5, 0.5,
        /// 0.2], a probe of 0.5 returns 2 even if BinarySearch hits 1, because the forward scan
        /// moves to the last equal entry. A probe of 0.4 has insertion point 3 and returns 2, and a
        /// probe of 1.0 returns -1.
        /// </summary>
        private int FindFirstGreaterOrEqual_ByVisibility(MusicUniverseBaseItem item, List<MusicUniverseBaseItem> source, int startIndexSearch = 0)
        {
            int retVal = -1;

            int index = source.BinarySearch(startIndexSearch, source.Count - startIndexSearch, item, visibilityComparer);

            if (index < 0)
            {
                // not found
                retVal = ~index - 1;
            }
            else
            {
                retVal = index;

                // found
                // Get last item in list, which has same visibility as needed item
                for(int i = index; i < source.Count; ++i)
                {
                    if (source[i].Visability == item.Visability)
                    {
                        retVal = i;
                    }
                    else if(source[i].Visability< item.Visability)
                    {
                        break;
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// When the total group capacity is not below the number of source items, nothing is filled
        /// and an empty list is returned; with the default capacity of 4, that means four or fewer
        /// source items. Otherwise groups are cleared and filled in order, each until IsGroupFull,
        /// from the visibility-sorted items in the viewport. The result is the groups' items
        /// concatenated.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay_FixedGroups()
        {
            List<MusicUniverseBaseItem> retVal = new List<MusicUniverseBaseItem>();

            int fixedAmountOfItemsToDisplay = 0;
            for (int i = 0; i < _fixedGroupsItemsize.Count; ++i)
            {
                fixedAmountOfItemsToDisplay += _fixedGroupsItemsize[i].ElementsInGroup;
            }

            if (fixedAmountOfItemsToDisplay < _originalSourceList.Count)
            {
                List<MusicUniverseBaseItem> itemsFromDB = GetVisibleItems(null);

                if (itemsFromDB.Count > 0)
                {
                    Parent.DebugDataModel.UpdateLog(string.Format("Items between borders: {0}, Importance [{1:F6}, {2:F6}]",
                        itemsFromDB.Count, itemsFromDB[itemsFromDB.Count - 1].Importance, itemsFromDB[0].Importance));
                }

                int currentIndex = 0;
                _fixedGroupsItemsize.ForEach((g) => g.RemoveItems());

                for (int i = 0; i < _fixedGroupsItemsize.Count; ++i)
                {
                    MusicUniverseItemSizeGroup g;
                    for (g = _fixedGroupsItemsize[i]; !g.IsGroupFull() && currentIndex < itemsFromDB.Count; currentIndex++)
                    {
                        g.AddItem(itemsFromDB[currentIndex]);
                    }
                }

                Update_CurrentTextImportanceForFixedItems();
                _fixedGroupsItemsize.ForEach(g => retVal.AddRange(g.Items));
            }

            return retVal;
        }

        /// <summary>
        /// Dispatches on UseFixedGroups, which the UI toggles and whose change also updates
        /// UseAlgotitmhGroups.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay()
        {
            List<MusicUniverseBaseItem> retVal = null;

            if (UseFixedGroups)
            {
                retVal = GetItemsToDisplay_FixedGroups();
            }
            else
            {
                retVal = GetItemsToDisplay_ByAlg();
            }
            return retVal;
        }
    }
}
