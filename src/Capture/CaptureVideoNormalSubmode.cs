using ManagedInterfaces;
using BelsaTra;
using jData;
using jData.recordings;
using BelsaTra.GraphicTools;
using MediaManager.Base;
using BelsaTra.Tools;
using BelsaTra.Utils;
using log4net;
#if !PureExternalGUIAppMode
using BaseServices;
using BaseServicesNet;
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
