using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Feature group levels per licensed product. Each row has one level per feature group, in
	/// the order of FeatureLimitations.FeatureGroups: Radio, Wishlist, Search, CaptureVideo,
	/// ScreenCapturing, CaptureAudio, Convert, DVDrip, Codecs, TV, MOP, BuyNow.
	/// A product grants its level only for the groups it sells; the rest stay at Demo.
	/// </summary>
	public class FeatureLimitations_Products_Matrix
	{
		private const FeatLvl D = FeatLvl.Demo;
		private const FeatLvl P = FeatLvl.Platinum;
		private const FeatLvl S = FeatLvl.Standard;
		private const FeatLvl R = FeatLvl.Premium;

		//                                       Radio Wish Search CapV Screen CapA Conv DVD Codecs TV MOP BuyNow
		public FeatLvl[] Tormera_Demo      = { D, D, D, D, D, D, D, D, D, D, D, D };
		public FeatLvl[] Tormera_Platinum  = { P, P, P, P, P, P, P, P, P, P, P, P };
		public FeatLvl[] RT_Platinum       = { P, P, D, D, D, D, D, D, P, D, P, P };
		public FeatLvl[] Moviebox_Platinum = { D, D, D, P, P, D, P, P, P, P, P, P };
		public FeatLvl[] Music_Platinum    = { P, P, P, D, D, P, D, D, P, D, P, P };
		public FeatLvl[] M_Rec_Standard    = { S, S, S, D, D, S, D, D, S, D, S, S };
		public FeatLvl[] TVRecorder        = { D, D, D, P, D, D, D, D, P, P, P, P };
		public FeatLvl[] Music_Edition     = { S, S, S, D, D, S, D, D, S, D, S, S };
		public FeatLvl[] ZalneTia          = { S, S, S, S, D, S, S, D, S, S, S, S };
		public FeatLvl[] Radio_Edition     = { S, S, D, D, D, D, D, D, S, D, S, S };
		public FeatLvl[] TormeraOneEdition = { R, R, R, R, R, R, R, R, R, R, R, R };
		public FeatLvl[] TormeraFreeware   = { D, D, D, D, D, D, D, D, D, D, D, D };
	}
}
