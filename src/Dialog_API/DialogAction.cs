namespace Dialog_API
{
    /// <summary>An action a server page offers (link "action:&lt;uid&gt;"); Next_ActionID is sent to getaction.</summary>
    public class DialogAction
    {
        public string caption;
        public ActionIDObject Next_ActionID;
    }
}
