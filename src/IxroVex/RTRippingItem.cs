/*
 * Tracks one stream's listening and downloading state, which the constructor derives from a
 * ripping mode, and keeps a list of list-server rows in sync with it. UpdateGUIFlags copies the
 * flags into every row and gives all rows the first row's display object. UpdateAgesGUIItems turns
 * stored start stamps, in seconds since 1970, into row ages. UpdateServerStatus maps ripper states
 * onto rows. The IsListening and IsDownloading setters report each change to the business logic,
 * and the constructor reports the connection type last, so rtbl must already be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PostProcessing;
using BelsaTra;
using IxroVex.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
	public abstract class RTRippingItem
	{
		protected List<RTListServerItem> GUIServerItems { get; }= new List<RTListServerItem>();

		protected static DateTime BEGIN_TIMESTAMP = new DateTime(1970, 1, 1);

		protected RTBusinessLogic rtbl;

		protected Radio_LivingItemDisplayData itemDisplayData = null;

		bool _isListening = false;
		bool _isDownloading = false;

		public RTRippingItem(RTStreamItem stream, RTBusinessLogic bsLogic, RippingMode mode, Boolean listen)
		{
			StreamItem = stream;
			rtbl = bsLogic;

			// Any mode except none counts as downloading. The switch sets the mode flags directly,
			// so none leaves every mode flag false.
			_isDownloading = mode != RippingMode.none;
			_isListening = listen;

			switch (mode)
			{
				case RippingMode.manual:
					IsManual = true;
					IsContinous = false;
					break;

				case RippingMode.manual_countinous:
					IsManual = true;
					IsContinous = true;
					break;

				case RippingMode.wishunting:
					IsWishHunting = true;
					IsContinous = false;
					break;

				case RippingMode.automatic:
					IsAutomatic = true;
					IsContinous = false;
					break;

				case RippingMode.recording_job:
					IsRecordingTimer = true;
					IsContinous = true;
					break;
				default:
					break;
			}
			reportConnectionUsecase();
		}
		public void reportConnectionUsecase()
		{
			rtbl._broadcastNotificationThread.Notify(BroadcastStreamAPI.RippingConnectionTypeChanged(this));
		}
		public string StreamUID
		{
			get { return StreamItem.StreamUID; }
		}

		/// <summary>
		/// Both stamps are seconds since 1970 UTC, as given by TimeStampInSeconds; 0 means no start
		/// is known, and the row age is then shown as 0.
		/// </summary>
		public int ContinuousAge_TimeStamp { get; set; }
		public int Age_TimeStamp { get; set; }

		public eServerStatus ServerStatus {get; set;}

		// this is where we get our scream-wherever from
		public RTStreamItem StreamItem { get; set; }

		public bool IsListening
		{
			get { return _isListening; }

			set
			{
				if (_isListening != value)
				{
					_isListening = value;
					rtbl.UDE_ReportPlayState(StreamUID, value);
				}
			}
		}

		public bool IsAutomatic { get; protected set; }
		public bool IsManual { get; protected set; }
		public bool IsWishHunting { get; protected set; }
		public bool IsRecordingTimer { get; protected set; }
		public bool IsContinous { get; protected set; }
		public string RecordingJobComment { get; protected set; }
		/// <summary>
		/// Checked in a fixed order: listen-only (only when requested), then automatic, then wish
		/// hunting, then manual or timer. The IsDownloading setter passes false, so a listen-only
		/// item is still reported by its mode.
		/// </summary>
		protected eRecordRipType getRecTypeFromRipType(bool checkListenOnlyFirst)
		{
			if (checkListenOnlyFirst && IsListening && !IsDownloading)
			{
				return eRecordRipType.none;
			}
			else if (IsAutomatic)
			{
				return eRecordRipType.automatic;
			}
			else if (IsWishHunting)
			{
				return eRecordRipType.whislist;
			}
			else if (IsManual || IsRecordingTimer)
			{
				return eRecordRipType.manual;
			}
			return eRecordRipType.none;
		}
		public bool IsDownloading
		{
			get { return _isDownloading; }
			protected set
			{
				if (_isDownloading != value)
				{
					_isDownloading = value;
					rtbl.ReportRecordStateToTormeraServer(StreamUID, getRecTypeFromRipType(false), value); //UDC: send man record
				}
			}
		}
		public bool IsActive
		{
			get { return IsListening || IsDownloading; }
		}

		public bool IsJustStarted { get; set; }
		public bool HasValidTrack { get; protected set; }
		public bool IsFavorite
		{
			get { return StreamItem.IsFavorite; }
		}

		public long DownloadedBytes { get; set; }
		/// <summary>
		/// Read-and-reset: a second read returns 0 until more bytes have been added to
		/// DownloadedBytes.
		/// </summary>
		public long DownloadedLastRefresh
		{
			get
			{
				long bytesSinceLastRead = DownloadedBytes;
				DownloadedBytes = 0;
				return bytesSinceLastRead;
			}
		}

		protected RTListServerItem FirstGUIServerItem
		{
			get
			{
				return GUIServerItems.Count > 0 ? GUIServerItems[0] : null;
			}
		}

		protected static int TimeStampInSeconds()
		{
			TimeSpan diff = DateTime.UtcNow - BEGIN_TIMESTAMP;
			return (int)diff.TotalSeconds;
		}

		/// <summary>
		/// Example: at 1000 seconds with Age_TimeStamp 880, an imprecise row gets Age 120, and the
		/// same value goes to the singleton. Ages are only recalculated while the server is
		/// running.
		/// </summary>
		protected void UpdateAgesGUIItems()
		{
			int actTimeStamp = TimeStampInSeconds();

			GUIServerItems.ForEach(delegate(RTListServerItem itm)
				{
					itm.setLivingItemDisplayData(itemDisplayData);
					if (ServerStatus == eServerStatus.running)
					{
						if (itm.PreciseAge == false)
						{
							if (Age_TimeStamp == 0)
							{
								itm.Age = 0;
							}
							else {
								itm.Age = actTimeStamp - Age_TimeStamp;
							}
							ItemDisplayAndPlayerBusinessLogic.Instance.onUpdate_PlayTimeInSeconds(StreamItem.StreamUID, itm.Age);
						}

						if (ContinuousAge_TimeStamp == 0)
						{
							itm.ContinuousAge = 0;
						}
						else {
							itm.ContinuousAge = actTimeStamp - ContinuousAge_TimeStamp;
						}
					}
				});
		}
		/// <summary>
		/// Before the rows go, the first row's ages are turned back into stamps, and its display
		/// object is kept. Example: now 1000 with Age 30 gives Age_TimeStamp 970, so rows added
		/// later go on counting from the same start.
		/// </summary>
		public void RemoveAllGUIItemsByResourceName(string resource)
		{
			int now = TimeStampInSeconds();

			if (FirstGUIServerItem != null)
			{
				Age_TimeStamp = now - FirstGUIServerItem.Age;
				ContinuousAge_TimeStamp = now - FirstGUIServerItem.ContinuousAge;
				itemDisplayData = FirstGUIServerItem.getDisplayItem() as Radio_LivingItemDisplayData;
			}

			GUIServerItems.RemoveAll(i => i.ResourceName.Equals(resource));
		}
		/// <summary>
		/// Rows are matched by ItemID and resource name. A new item with no match is ignored; a
		/// match is replaced in place, which keeps the list order and so leaves FirstGUIServerItem
		/// stable.
		/// </summary>
		public void ReplaceGUIItem(RTListServerItem newItm)
		{
			//INFO: we can not compare the VIEW via ID CRC, we have to use our one CD-RomID & SlashSlot stuff!!
			int pos = GUIServerItems.FindIndex(i => i.ItemID == newItm.ItemID && i.ResourceName.Equals(newItm.ResourceName));
			if (pos != -1)
			{
				RTListServerItem oldItm = GUIServerItems[pos];
				//INFO: the ViewPath is set by the NaviController only and should not be changed!!
				newItm.ViewPath = oldItm.ViewPath;
				GUIServerItems.RemoveAt(pos);
				GUIServerItems.Insert(pos, newItm);
				UpdateGUIFlags();
				UpdateAgesGUIItems();
			}
		}
		public void AddGUIItem(RTListServerItem newItm)
		{
			if (newItm != null)
			{
				GUIServerItems.Add(newItm);
				UpdateGUIFlags();
				UpdateAgesGUIItems();
			}
		}

		/// <summary>
		/// Clearing IsDownloading reports to the server only if it was set; the mode flags change
		/// without any report.
		/// </summary>
		public void resetDownloadFlags()
		{
			IsDownloading = false;
			IsContinous = false;
			IsRecordingTimer = false;
			IsWishHunting = false;
		}

		public void SetStopped()
		{
			resetDownloadFlags();
			IsListening = false;
			HasValidTrack = false;
			IsAutomatic = false;
			IsManual = false;
			IsJustStarted = false;
			DownloadedBytes = 0;
			UpdateGUIFlags();
		}
		/// <summary>
		/// Flags are copied first so that the first row builds its display object with current
		/// values; that same object is then given to every row. With no rows, the previous display
		/// object is kept. Recording is reported as with or without a track, depending on
		/// HasValidTrack.
		/// </summary>
		public void UpdateGUIFlags()
		{
			GUIServerItems.ForEach(delegate(RTListServerItem itm)
				{
					itm.UpdateFlagsFromRippingItem(this);
				});
			if (FirstGUIServerItem != null)
			{
				itemDisplayData = FirstGUIServerItem.getDisplayItem() as Radio_LivingItemDisplayData;
			}
			GUIServerItems.ForEach(delegate(RTListServerItem itm)
				{
					itm.setLivingItemDisplayData(itemDisplayData);
				});

			ItemDisplayAndPlayerBusinessLogic.Instance.onRecordingStateChanged(StreamItem.StreamUID, IsDownloading && HasValidTrack, IsDownloading && !HasValidTrack);
		}
		/// <summary>
		/// Buffering and ripping both map to running; unknown values fall to idle. Rows reset
		/// imprecise ages only on a change to running, but every call pushes the status to all
		/// rows, even when it has not changed.
		/// </summary>
		public void UpdateServerStatus(RippingStatus status)
		{
			eServerStatus serverSts = eServerStatus.idle;

			switch (status)
			{
				case RippingStatus.RIPPING_STATUS_BUFFERING:
				case RippingStatus.RIPPING_STATUS_RIPPING:
					serverSts = eServerStatus.running;
					break;
				case RippingStatus.RIPPING_STATUS_RECONNECTING:
					serverSts = eServerStatus.reconecting;
					break;
				case RippingStatus.RIPPING_STATUS_CONNECTING:
					serverSts = eServerStatus.connecting;
					break;
				case RippingStatus.RIPPING_STATUS_DISCONNECTING:
					serverSts = eServerStatus.disconecting;
					break;
				case RippingStatus.NO_RIPPING:
				default:
					serverSts = eServerStatus.idle;
					break;
			}
			if (ServerStatus != serverSts)
			{
				ServerStatus = serverSts;

				if (ServerStatus == eServerStatus.running)
				{
					GUIServerItems.ForEach(delegate(RTListServerItem itm)
					{
						itm.ResetPlayTimeValue();
					});
				}
				ItemDisplayAndPlayerBusinessLogic.Instance.onUpdateShowPlayTime(StreamItem.StreamUID, IsActive);

			}
			GUIServerItems.ForEach(delegate(RTListServerItem itm)
			{
				itm.ServerStatus = serverSts;
			});
		}
	}
}
