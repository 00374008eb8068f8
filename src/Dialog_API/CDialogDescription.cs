using System.Collections.Generic;

namespace Dialog_API
{
    /// <summary>A dialog or web panel as the dialog server describes it.</summary>
    public class CDialogDescription
    {
        public DialogDescriptionGeneral General;
        public DialogDescriptionInAppPage InAppPage;
        public DialogSize Size;
        public DialogPos Pos;
        public List<DialogAction> Actions;
    }
}
