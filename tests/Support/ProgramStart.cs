using BelsaTra.BaseServicesNet;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using ManagedConfig;

namespace IxroVex.Tests
{
    /// <summary>
    /// The server part of the program's start, as IxroVexKernel.initializeComponentsAndInterfaces and its dofirstLogin do it:
    /// settings pointing at the server stand-in, session instance, server API (once a process), first login.
    /// </summary>
    public static class ProgramStart
    {
        /// <summary>Starts the server side and gives the stand-in's address ("127.0.0.1:port").</summary>
        public static string StartProgram()
        {
            ServerFixture.PointProgramAtServer();
            RSConfigWrapper.RegisterAllConfigValues();
            TormeraSession.Instance.InitializeTormeraSessionInstance(RSConfigWrapper.Instance);
            if (TormeraServerBaseAPI.GetCurrentSession() == null) // it may only run once a process
                TormeraServerBaseAPI.InitializeServerAPI(RSConfigWrapper.Instance, null);
            TormeraLoginManager.Instance.firstLogin();
            return "127.0.0.1:" + ServerFixture.Port;
        }
    }
}
