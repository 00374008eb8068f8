/*
 * A web control model for the apps tab that adds nothing to WebCtrlDataModel.
 */
namespace Dialog_API
{
    public class TormeraAppsTabWebCtrlDataModel : WebCtrlDataModel
    {

    }
}
