/*
 * A "more" entry for a search tab. It holds the caption and the tab type, and OnClick passes that
 * tab type to the callback given at construction; when that callback is null, OnClick does
 * nothing.
 */
using System;
using System.Windows;

namespace SearchMusic
{
    public class SearchArtistGUIData_MoreButton : SearchArtistGUIData
    {
        private Action<SearchTabType> actionClickOnMore;

        public SearchArtistGUIData_MoreButton(string txt, SearchTabType typ, Action<SearchTabType> clickOnMore)
        {
            Text_More = txt;
            TabType = typ;
            actionClickOnMore = clickOnMore;
        }

        public string Text_More { get; private set; }
        public SearchTabType TabType { get; private set; }

        public void OnClick()
        {
            if (actionClickOnMore != null)
                actionClickOnMore(TabType);
        }

    }
}
