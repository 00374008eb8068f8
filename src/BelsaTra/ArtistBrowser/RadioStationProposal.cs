/*
 * Builds a radio station proposal from either a stream list entry or a stream item. It copies
 * station and stream uids and the name, and hands itself to a radio station concept.
 */
using System;
using jData.broadcast.radio;
using Wishlist;
using IxroVex;

namespace BelsaTra.ArtistBrowser
{
	public class RadioStationProposal : SearchProposalItem
	{
		public RadioStationProposal(StreamListItem stItm) : base(ProposalType.RadioStation)
		{
			this.StationUId = stItm.stream.stationUID;
			this.StationName = stItm.stream.name;
			this.SearchProposal_DisplayText = StationName;
			this.StationLogoPath = stItm.stream.logo;
			this.StreamUId = stItm.stream.streamUID;
		}

        public RadioStationProposal(RTStreamItem streamItem) : base(ProposalType.RadioStation)
		{
			this.StationUId = streamItem.StationUID;
			this.StreamUId = streamItem.StreamUID;
			this.StationName = streamItem.StreamName;
			// This path sets no logo, so StationLogoPath stays null.
			this.SearchProposal_DisplayText = streamItem.StreamName;
        }

		protected override bool hasSameProposalData(SearchProposalItem other)
		{
			// Matches on the stream uid, not the station uid, so two streams of one station stay
			// separate proposals.
			return String.Compare(this.StreamUId, (other as RadioStationProposal).StreamUId) == 0;
		}

		public string StreamUId {
			get;
			set;
		}

		public string StationUId {
			get;
			set;
		}

		public string StationName {
			get;
			set;
		}

		public string StationLogoPath {
			get;
			set;
		}

		protected override IxroVex.TormeraConcept createTormeraConcept()
		{
			return new IxroVex.TormeraConcept_RadioStation(this);
		}
	}
}
