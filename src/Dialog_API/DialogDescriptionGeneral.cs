namespace Dialog_API
{
    /// <summary>General part of a dialog description: the page (.htm URL) shown, title, modality.</summary>
    public class DialogDescriptionGeneral
    {
        public string content;
        public string title;
        public bool modal;
        public bool frameless;
    }
}
