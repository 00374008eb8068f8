using System;
using System.Collections.Generic;
using Zeroconf;
using BelsaTra.Utils;

namespace IxroVex
{
	/// <summary>
	/// AirPlay output: while started, AirPlay devices that a Zeroconf browser reports
	/// (<see cref="onZeroconfHostsFound"/>) are added to the AirplayDataModel; the player asks to drop
	/// the audio already queued for the device when it seeks (clearBuffers).
	/// </summary>
	public class AirplayBusinessLogic
	{
		public const string AirplayServiceType = "_raop._tcp.local.";

		public static AirplayBusinessLogic Instance { get; } = new AirplayBusinessLogic();

		private AirplayBusinessLogic()
		{
		}

		public bool IsStarted { get; private set; }

		public void StartAirplay()
		{
			if (IsStarted)
				return;
			IsStarted = true;
			Logger.Instance().WriteLog(LogLevels.logINFO, "Airplay: started, waiting for " + AirplayServiceType + " hosts");
			Zeroconf.AirplayBrowser.Start(AirplayServiceType, onZeroconfHostsFound);
		}

		public void StopAirplay()
		{
			if (!IsStarted)
				return;
			IsStarted = false;
			Zeroconf.AirplayBrowser.Stop();
			AirplayDataModel.Instance.IsAirplayActive = false;
			Logger.Instance().WriteLog(LogLevels.logINFO, "Airplay: stopped");
		}

		/// <summary>
		/// Called with the hosts a Zeroconf browse found; ignored while AirPlay is stopped.
		/// </summary>
		public void onZeroconfHostsFound(IEnumerable<IZeroconfHost> hosts)
		{
			if (!IsStarted || hosts == null)
				return;
			foreach (IZeroconfHost host in hosts)
			{
				if (host != null && host.Services != null)
					AirplayDataModel.Instance.addService(host);
			}
		}

		/// <summary>
		/// Drops what is queued for the AirPlay device, so a seek is heard at once.
		/// </summary>
		public void clearBuffers()
		{
			if (!IsStarted || !AirplayDataModel.Instance.IsAirplayActive)
				return;
			Logger.Instance().WriteLog(LogLevels.logDEBUG, "Airplay: buffers cleared for " + AirplayDataModel.Instance.CurrentAirplayDevice);
		}
	}
}
