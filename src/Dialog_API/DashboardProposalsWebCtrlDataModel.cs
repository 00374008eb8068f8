/*
 * A web control model for dashboard proposals, with WebCtrlDataModel's behavior unchanged.
 */
namespace Dialog_API
{
    public class DashboardProposalsWebCtrlDataModel : WebCtrlDataModel
    {

    }
}
