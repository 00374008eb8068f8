/*
 * Wraps an item-data object as a queue job whose state starts as queued and is moved to one of two
 * end states by setFinished. setNewTexts stores status and tooltip resource keys under a lock, and
 * the next getJobProgress call resolves them and clears them. UpdateText writes directly into the
 * wrapped item data.
 */
using PostProcessing;
using SolneTor;

namespace IxroVex
{
	public class RTRecordingItemForPPQ : PPQJob
	{
		PostProcessing.JobStateType _jobState;
		TormeraItemData _itemData;
		string newStatusResource = null;
		string newTooltipResource = null;

		public RTRecordingItemForPPQ(TormeraItemData itmData)
		{
			_itemData = itmData;
			_jobState = PostProcessing.JobStateType.queued;
		}
		public override PostProcessing.JobStateType getState()
		{
			return _jobState;
		}

		public override bool stopJob()
		{
			return base.stopJob();
		}
		public override bool NoActionsAllowedInPpqGui()
		{
			return true;
		}
		public override void getJobProgress(PPQJobProgressInfo info)
		{
			// The keys are consumed once: after being delivered they are cleared, so later polls
			// leave info untouched until setNewTexts supplies new keys. The shared lock keeps a
			// status key from being paired with a different call's tooltip key.
			lock (this)
			{
				if (newStatusResource != null)
				{
					info.statusText = BelsaTra.Utils.GUIUtils.GetStringResource(newStatusResource);
					info.tooltipText = BelsaTra.Utils.GUIUtils.GetStringResource(newTooltipResource);
					newStatusResource = newTooltipResource = null;
				}
			}
		}
		public void setNewTexts(string status, string tooltip)
		{
			lock (this)
			{
				newStatusResource = status;
				newTooltipResource = tooltip;
			}
		}
		public void setFinished(bool filteredOut)
		{
			// A filtered-out recording ends in third_rdy; every other recording ends in finished.
			_jobState = filteredOut ? PostProcessing.JobStateType.third_rdy : PostProcessing.JobStateType.finished;
		}

		public void UpdateText(string txt)
		{
			_itemData.DescriptionInPPQ = txt;
		}
	}
}
