using ManagedInterfaces;
using BelsaTra;
using jData;
using BelsaTra.Utils;
using log4net;
#if !PureExternalGUIAppMode
#endif
using IxroVex;

namespace Capture
{
    public enum CaptureVideoNormalSubmode
    {
        ChooseSource = 0,
        ShowRecordings = 1,
    }
}
