/*
 * Polls the drive list on a timer thread and compares the ready removable drives with a dictionary
 * keyed by root path. Devices that have gone are marked ejected and removed from the database, new
 * ones are added to it, and the matching event fires for each. The comparison runs under a lock,
 * but the database calls and events run after the lock is released, so handlers can read
 * DetectedDevices without blocking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IxroVex.MM;
using MediaManager.Model;

namespace MediaManager
{
	/// <summary>
	/// Watches the removable drives (checked every few seconds) and reports each one that comes
	/// or goes as a device; arrived devices are added to the media database.
	/// </summary>
	public class MediaDetector : IMediaDetector, IDisposable
	{
		private readonly MediaDatabase.MediaDatabase database;
		private readonly Dictionary<string, Device> detected = new Dictionary<string, Device>();
		private Timer timer;

		public MediaDetector(MediaDatabase.MediaDatabase database, int pollMilliseconds = 5000)
		{
			this.database = database;
			// A zero or negative interval creates no timer, so Poll then runs only when called
			// directly.
			if (pollMilliseconds > 0)
				timer = new Timer(_ => Poll(), null, 0, pollMilliseconds);
		}

		public event EventHandler<Device> MediaArrived;
		public event EventHandler<Device> MediaRemoved;

		public IEnumerable<Device> DetectedDevices
		{
			get { lock (detected) { return detected.Values.ToList(); } }
		}

		/// <summary>
		/// Compares the removable drives that are ready with the ones seen before.
		/// </summary>
		public void Poll()
		{
			List<DriveInfo> drives;
			try
			{
				drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).ToList();
			}
			catch (Exception)
			{
				// If enumerating the drives fails, the whole round is skipped and the known
				// devices stay unchanged until the next poll.
				return;
			}

			var arrived = new List<Device>();
			var removed = new List<Device>();
			lock (detected)
			{
				var now = drives.ToDictionary(d => d.RootDirectory.FullName, d => d);
				foreach (var root in detected.Keys.Where(k => !now.ContainsKey(k)).ToList())
				{
					removed.Add(detected[root]);
					detected.Remove(root);
				}
				foreach (var drive in drives.Where(d => !detected.ContainsKey(d.RootDirectory.FullName)))
				{
					string label;
					// Reading the volume label can throw; the drive name is used instead, and also
					// when the label is empty.
					try { label = string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name : drive.VolumeLabel; }
					catch (Exception) { label = drive.Name; }
					var device = new Device("USB:" + drive.RootDirectory.FullName, label, drive.RootDirectory.FullName, true);
					detected[drive.RootDirectory.FullName] = device;
					arrived.Add(device);
				}
			}

			foreach (var device in removed)
			{
				device.IsEjected = true;
				database.RemoveDevice(device.Id);
				MediaRemoved?.Invoke(this, device);
			}
			foreach (var device in arrived)
			{
				database.AddDevice(device);
				MediaArrived?.Invoke(this, device);
			}
		}

		public void Dispose()
		{
			timer?.Dispose();
			timer = null;
		}
	}
}
