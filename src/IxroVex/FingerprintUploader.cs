/*
 * Sends one shared FpUploadData object to FingerprintAPI on thread-pool tasks. askIfUploadIsNeeded
 * fills in the codec and sets IsUploadNeeded asynchronously, while uploadData fills in length and
 * fingerprints, then uploads. Both methods modify the same data object.
 */
using System.Threading.Tasks;

namespace IxroVex
{
	public class FingerprintUploader
	{
		private IxroVex.TormeraServerAPI.FpUploadData fpUploadData;

		public FingerprintUploader(IxroVex.TormeraServerAPI.FpUploadData data)
		{
			fpUploadData = data;
		}

		/// <summary>
		/// Stays null until the background ask finishes, so callers must treat null as "no answer
		/// yet".
		/// </summary>
		public bool? IsUploadNeeded { get; private set; } = null;

		public void askIfUploadIsNeeded(string codecName)
		{
			fpUploadData.codecName = codecName;
			Task.Run(() => askUpload());
		}

		private void askUpload()
		{
			IsUploadNeeded = IxroVex.TormeraServerAPI.FingerprintAPI.askUpload(fpUploadData);
		}

		public void uploadData(int trackLength, string fingerprintStart, string fingerprintOverall)
		{
			fpUploadData.songLength = trackLength;
			fpUploadData.fingerprintStart = fingerprintStart;
			fpUploadData.fingerprintOverall = fingerprintOverall;
			Task.Run(() => IxroVex.TormeraServerAPI.FingerprintAPI.uploadData(fpUploadData));
		}
	}
}
