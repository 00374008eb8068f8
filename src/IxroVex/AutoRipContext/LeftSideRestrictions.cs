using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// State of the radio view's left side: what it restricts by (genre, country ...), which of
    /// its entries and own entries are selected, and the one/two column layout. The server reports
    /// type and selection with every browse answer; changes go out with the next request. The
    /// config form is "type=genre;layout=layout_2_columns".
    /// </summary>
    public class LeftSideRestrictions
    {
        public LeftSideRestrictions(string cfg)
        {
            NavigationType = eLeftSideNavigationType.genre;
            LayoutView = eColumnLayoutView.layout_1_column;
            SelectedValues = new List<int>();
            SelectedOwnValues = new List<string>();
            if (!string.IsNullOrEmpty(cfg))
            {
                foreach (var part in cfg.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = part.Split(new[] { '=' }, 2);
                    if (kv.Length != 2) continue;
                    eLeftSideNavigationType t;
                    eColumnLayoutView l;
                    if (kv[0].Trim() == "type" && Enum.TryParse(kv[1].Trim(), true, out t)) NavigationType = t;
                    if (kv[0].Trim() == "layout" && Enum.TryParse(kv[1].Trim(), true, out l)) LayoutView = l;
                }
            }
        }

        /// <summary>Raised after the user changed the type or the layout (the parts kept in the config form).</summary>
        public event Action Changed;

        public eLeftSideNavigationType NavigationType { get; private set; }
        public eColumnLayoutView LayoutView { get; private set; }
        public List<int> SelectedValues { get; private set; }
        public List<string> SelectedOwnValues { get; private set; }

        public string ToConfigString()
        {
            return "type=" + NavigationType + ";layout=" + LayoutView;
        }

        public void LoadFromServerResponse(RadioViewServerResponse response)
        {
            if (response == null)
            {
                return;
            }
            eLeftSideNavigationType t;
            if (!string.IsNullOrEmpty(response.RestrictionType) && Enum.TryParse(response.RestrictionType, true, out t))
            {
                NavigationType = t;
            }
            SelectedValues = response.RestrictionValues != null ? new List<int>(response.RestrictionValues) : new List<int>();
            SelectedOwnValues = response.OwnItemsRestrictionValues != null ? new List<string>(response.OwnItemsRestrictionValues) : new List<string>();
        }

        /// <summary>
        /// Takes new selections as comma separated lists; true when anything changed.
        /// </summary>
        public bool ChangeRestrictionValues(string newValue, string newLeftSideOwnItems)
        {
            var values = (newValue ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => { int n; return int.TryParse(v.Trim(), out n) ? (int?)n : null; })
                .Where(v => v.HasValue).Select(v => v.Value).ToList();
            var own = (newLeftSideOwnItems ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
            if (values.SequenceEqual(SelectedValues) && own.SequenceEqual(SelectedOwnValues))
            {
                return false;
            }
            SelectedValues = values;
            SelectedOwnValues = own;
            return true;
        }

        /// <summary>
        /// A new type clears the selection; true when the type changed.
        /// </summary>
        public bool ChangeRestrictionType(eLeftSideNavigationType newType)
        {
            if (newType == NavigationType)
            {
                return false;
            }
            NavigationType = newType;
            SelectedValues.Clear();
            SelectedOwnValues.Clear();
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Switches between one and two columns; always a change.
        /// </summary>
        public bool ChangeLayoutView()
        {
            LayoutView = LayoutView == eColumnLayoutView.layout_1_column ? eColumnLayoutView.layout_2_columns : eColumnLayoutView.layout_1_column;
            Changed?.Invoke();
            return true;
        }

        public bool IsSelected(int itemID)
        {
            return SelectedValues.Contains(itemID);
        }

        public void AddToParams(NameValueCollection parameters)
        {
            parameters.Add("leftSideMode", NavigationType.ToString());
            if (SelectedValues.Count > 0)
            {
                parameters.Add("leftSideSelectedItems", string.Join(",", SelectedValues));
            }
            if (SelectedOwnValues.Count > 0)
            {
                parameters.Add("leftSideOwnSelectedItems", string.Join(",", SelectedOwnValues));
            }
        }
    }
}
