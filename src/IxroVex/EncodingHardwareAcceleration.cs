/*
 * Static helpers that query and toggle GPU encoding acceleration through the
 * EncodingProfilesDataModel singleton. Each one first asks for the available acceleration key, and
 * NotAvailable leads to false or an empty name. All three run under one shared lock, so the key
 * lookup and the query or set that follows are not interleaved with each other.
 */
namespace IxroVex
{
	public static class EncodingHardwareAcceleration
	{
		private const string NvidiaGPUEncodingHardwareName = "Nvidia";
		private const string IntelGPUEncodingHardwareName = "Intel";
		private const string AMDGPUEncodingHardwareName = "AMD";

		/// <summary>
		/// Returns true only when a key exists and the data model also reports that key as
		/// available.
		/// </summary>
		public static bool CanSwitchGPUHardwareAcceleration(bool newValue)
		{
			lock (lockObject)
			{
				HardwareAccelerationKey hardwareAccelerationForHardwareEncoding = EncodingProfilesDataModel.Instance.GetAvailableHardwareAccelerationKey();

				if ((hardwareAccelerationForHardwareEncoding != HardwareAccelerationKey.NotAvailable))
				{
					bool isAvailable = EncodingProfilesDataModel.Instance.IsGPUHardwareAccelerationAvailable(hardwareAccelerationForHardwareEncoding);
					if (isAvailable)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Unlike the check above, this sets the value without asking
		/// IsGPUHardwareAccelerationAvailable. It returns true whenever any key exists.
		/// </summary>
		public static bool SwitchGPUHardwareAcceleration(bool newValue)
		{
			lock (lockObject)
			{
				HardwareAccelerationKey hardwareAccelerationForHardwareEncoding = EncodingProfilesDataModel.Instance.GetAvailableHardwareAccelerationKey();

				if ((hardwareAccelerationForHardwareEncoding != HardwareAccelerationKey.NotAvailable))
				{
					EncodingProfilesDataModel.Instance.SetGPUHardwareAcceleration(hardwareAccelerationForHardwareEncoding, newValue);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The H264 and HEVC keys of each vendor map to the same vendor name. Any other key,
		/// NotAvailable included, gives string.Empty.
		/// </summary>
		public static string GetGPUEncodingHardwareName()
		{
			lock (lockObject)
			{
				HardwareAccelerationKey hardwareAccelerationForHardwareEncoding = EncodingProfilesDataModel.Instance.GetAvailableHardwareAccelerationKey();

				if ((hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.NVIDIAH264HardwareAcceleration) || (hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.NVIDIAHEVCHardwareAcceleration))
				{
					return NvidiaGPUEncodingHardwareName;
				}
				else if ((hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.IntelH264HardwareAcceleration) || (hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.IntelHEVCHardwareAcceleration))
				{
					return IntelGPUEncodingHardwareName;
				}
				else if ((hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.AMDH264HardwareAcceleration) || (hardwareAccelerationForHardwareEncoding == HardwareAccelerationKey.AMDHEVCHardwareAcceleration))
				{
					return AMDGPUEncodingHardwareName;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Shared by all three methods; it serializes only callers of this class.
		/// </summary>
		static object lockObject = new object();
	}
}
