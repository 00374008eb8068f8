using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex.MM;
using MediaManager.Model;

namespace MediaManager
{
	/// <summary>
	/// The devices of the media database: the PC, the primary device (the one the organizer works
	/// on: the PC unless another device was made active) and the virtual device of the search
	/// results.
	/// </summary>
	public class DeviceManager : IDeviceManager
	{
		private readonly MediaDatabase.MediaDatabase database;
		private string primaryDeviceId = Device.PC_DEVICE_ID;

		public DeviceManager(MediaDatabase.MediaDatabase database)
		{
			this.database = database;
			database.Changed += (s, e) => DevicesChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler DevicesChanged;

		public Device PcDevice { get { return database.PcDevice; } }

		public Device PrimaryDevice
		{
			get { return database.GetDevice(primaryDeviceId) ?? database.PcDevice; }
		}

		public Device SearchResultsDevice { get { return database.SearchResultsDevice; } }

		public IEnumerable<Device> EnabledDevices
		{
			get { return database.GetDevices().Where(d => d.IsEnabled && !d.IsEjected).ToList(); }
		}

		/// <summary>
		/// Makes the device with the given root drive letter the primary one; false when no
		/// such device is known.
		/// </summary>
		public bool SetPrimaryDevice(char drive)
		{
			var device = database.GetDevices().FirstOrDefault(d => !string.IsNullOrEmpty(d.RootPath) && char.ToUpperInvariant(d.RootPath[0]) == char.ToUpperInvariant(drive));
			if (device == null)
				return false;
			primaryDeviceId = device.Id;
			DevicesChanged?.Invoke(this, EventArgs.Empty);
			return true;
		}
	}
}
