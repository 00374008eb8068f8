using System.Collections.Generic;

namespace Dialog_API
{
    /// <summary>A web panel inside the program (footer, dashboard, apps tab): its height and actions.</summary>
    public class DialogDescriptionInAppPage
    {
        public int height;
        public List<DialogAction> Actions;
    }
}
