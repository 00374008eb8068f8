/*
 * Three one-way WPF helpers used by the buy-now and change-view dialogs. CutoffConverter turns a
 * numeric binding into a flag. BuyNowConvert maps product ids to view types and view types to
 * display names. StringWithTranslatableFormatWithOneParameterConverter loads the shared
 * BuyNowResources dictionary on first use and can wrap a bound value in a localized try-button
 * caption. ConvertBack throws NotSupportedException in both converters.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Xml.XPath;
using System.Web;



using ManagedInterfaces;
using IxroVex;

using BelsaTra.Utils;
using BelsaTra.RSControls;


namespace Dialog_API
{
    internal class CutoffConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to 0 until set, so an unconfigured converter reports whether the value is
        /// positive.
        /// </summary>
        public double Cutoff { get; set; }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a boxed int throws InvalidCastException and null throws
            // NullReferenceException; the binding source must supply a double.
            double v = (double)value;
            // The comparison is strict: with Cutoff 10, a value of 10 gives false and 10.5 gives
            // true.
            return v > Cutoff;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    
    }

    internal class BuyNowConvert
    {

        /// <summary>
        /// These names fill the {0} and {1} placeholders of the change-view dialog label; Undefined
        /// and any unlisted value give "&lt;undefined&gt;".
        /// </summary>
        public static string ToString(TormeraViewType view)
        {
            switch (view)
            {
                case TormeraViewType.TormeraOne: return "TormeraOne"; 
                case TormeraViewType.TormeraStandard: return "TormeraStandard";
                case TormeraViewType.Tunebite: return "Tormera Tunebite"; 
                case TormeraViewType.Radiotracker: return "Tormera Radiotracker"; 
                case TormeraViewType.Light: return "Tormera Light";
                case TormeraViewType.Moviebox: return "Tormera Moviebox";
                case TormeraViewType.MusicRocket: return "Tormera Music";
                case TormeraViewType.Universe: return "Tormera Musiczoom"; 
                case TormeraViewType.MusicRecorder: return "Tormera Recorder";
                default: return "<undefined>";
            }
        }

        /// <summary>
        /// Only the listed *_BASIC ids map to a view; no product maps to TormeraStandard or
        /// Universe, and every other id gives Undefined.
        /// </summary>
        public static TormeraViewType ToTormeraView(TormeraProductId product)
        {
            switch (product)
            {
                case TormeraProductId.TORMERA_ONE_BASIC:
                    return TormeraViewType.TormeraOne;
                case TormeraProductId.TORMERA_TUNEBITE_BASIC:
                    return TormeraViewType.Tunebite;
                case TormeraProductId.TORMERA_RADIOTRACKER_BASIC:
                    return TormeraViewType.Radiotracker;
                case TormeraProductId.TORMERA_LIGHT_BASIC:
                    return TormeraViewType.Light;
                case TormeraProductId.TORMERA_MOVIEBOX_BASIC:
                     return TormeraViewType.Moviebox;
                case TormeraProductId.TORMERA_ROCKET_EDITION_BASIC:
                    return TormeraViewType.MusicRocket;
                case TormeraProductId.TORMERA_MUSICRECORDER_BASIC:
                    return TormeraViewType.MusicRecorder;
                default: return TormeraViewType.Undefined;
            }    
        }
    }

    internal class StringWithTranslatableFormatWithOneParameterConverter : IValueConverter
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance and loaded by whichever Convert
        /// call comes first.
        /// </summary>
        private static ResourceDictionary Res;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Res == null)
            {
                // A load failure is swallowed and leaves Res null, so the load is tried again on
                // the next call and the try caption comes out empty.
                try
                {
                    Res = Application.LoadComponent
                    (new System.Uri("IxroVex;component/DialogAPI/Dialogs/BuyNowResources.xaml", System.UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception)
                {
                }
            }

            string returnValue = String.Empty;

            string valueString = String.Empty;

            if (value != null)
            {
                valueString = value.ToString();
            }

            string parameterString = parameter as string;
            
            string tryButtonCaptionLocalized = null;
            if (Res != null && Res.Contains("BuyNowDlg_Button_Try_Caption"))
            {
                tryButtonCaptionLocalized = Res["BuyNowDlg_Button_Try_Caption"] as string;
            }

            // Only the exact parameter "TRY_BUTTON_CAPTION" formats the value; any other
            // parameter, or none, passes the value's text through.
            if (!String.IsNullOrEmpty(parameterString) && (parameterString == "TRY_BUTTON_CAPTION"))
            {
                if (String.IsNullOrEmpty(tryButtonCaptionLocalized))
                {
                    // A missing or empty caption gives an empty string, not the raw value.
                    returnValue = "";
                }
                else
                {
                    // The bound value fills {0}; a caption such as "{0} days" with value 14 would
                    // give "14 days".
                    returnValue = String.Format(tryButtonCaptionLocalized, value);
                }
            }
            else
            {
                // A null value gives an empty string.
                returnValue = valueString;
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("StringWithTranslatableFormatWithOneParameterConverter ConvertBack not supported!");
        }
    }
}
