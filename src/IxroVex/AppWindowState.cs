/*
 * Holds a main window's saved height, chosen GUI state and left-panel width preference.
 */
namespace IxroVex
{
    public class AppWindowState
    {
        public int ppqHeight;
        public EGuiState userSelected_GuiState;
        public bool userSelected_IsLeftPanelWide;
    }
}
