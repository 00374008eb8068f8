// Stand-in for Windows' COM NetworkListManager (netprofm, interop types INetworkListManager /
// NetworkListManager that InternetStatus creates). It reports what Windows would report from the
// network interfaces of this machine: connected when any interface other than loopback is up.
using System.Linq;
using System.Net.NetworkInformation;

namespace IxroVex
{
	public interface INetworkListManager
	{
		bool IsConnectedToInternet { get; }
		bool IsConnected { get; }
	}

	public class NetworkListManager : INetworkListManager
	{
		public bool IsConnected
		{
			get
			{
				try
				{
					return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
						&& n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
				}
				catch (NetworkInformationException)
				{
					return NetworkInterface.GetIsNetworkAvailable();
				}
			}
		}

		public bool IsConnectedToInternet => IsConnected;
	}
}
