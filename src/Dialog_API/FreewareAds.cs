/*
 * Plain data classes describing advertisements: menu ads keyed by string, and in-app ads with two
 * headlines, a button and a display duration, plus the triggers and idle button of their
 * collection. Only Headline.color contains logic.
 */
using System.Collections.Generic;

namespace Dialog_API
{
    public class FreewareAds {
        public class MenuAd {
            public string caption { get; set; }
            public string text { get; set; }
            public Button Button { get; set; }

        }
        public class Button {
            public string buttonText { get; set; }
            public string url { get; set; }
        }
        public class InAppAd {
            public Headline Headline1 { get; set; }
            public Headline Headline2 { get; set; }
            public string text { get; set; }
            public Button Button { get; set; }
            public double durationSeconds { get; set; }
        }
        public enum HeadlineSize {
            large, medium
        }
        public class Headline {
            string _color;
            public string caption { get; set; }
            /// <summary>
            /// The getter always prepends "#": a stored "FF8800" reads back as "#FF8800", and an
            /// unset color reads as "#".
            /// </summary>
            public string color { get { return "#" + _color; } set { _color = value; } }
            public HeadlineSize size { get; set; }
        }
        public class InAppAdCollection {
            /// <summary>
            /// The list starts empty rather than null, as do MenuAds and InAppAds, so readers can
            /// iterate them unless they are explicitly set to null.
            /// </summary>
            public List<InAppAd> Ads { get; set; } = new List<InAppAd>();


            public bool TriggerAppStart { get; set; }
            public bool TriggerPlayback { get; set; }
            public bool TriggerFileAdded { get; set; }
            public double TriggerIdleSeconds { get; set; }
            public Button IdleButton { get; set; }
        }
            public Dictionary<string, MenuAd> MenuAds { get; set; } = new Dictionary<string, MenuAd>();
        public InAppAdCollection InAppAds { get; set; } = new InAppAdCollection();
    }
}
