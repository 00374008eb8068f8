using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// Maps the installer's product/view numbers and licence products to editions.
	/// </summary>
	public static class TormeraProducts
	{
		/// <summary>
		/// The installer's view number (TormeraViewType's value); unknown numbers give Undefined.
		/// </summary>
		public static TormeraViewType getViewType(int viewID)
		{
			if (System.Enum.IsDefined(typeof(TormeraViewType), viewID))
				return (TormeraViewType)viewID;
			return TormeraViewType.Undefined;
		}

		/// <summary>
		/// The edition a licensed product runs as.
		/// </summary>
		public static TormeraViewType getViewTypeForProduct(TormeraProductId productId)
		{
			switch (productId)
			{
				case TormeraProductId.RadioTrax:
				case TormeraProductId.RadioEditionEPH:
					return TormeraViewType.Radiotracker;
				case TormeraProductId.Tunebite:
				case TormeraProductId.TVRecorder:
					return TormeraViewType.Tunebite;
				case TormeraProductId.Light:
					return TormeraViewType.Light;
				case TormeraProductId.Movie2Me:
					return TormeraViewType.Moviebox;
				case TormeraProductId.Music2Me:
				case TormeraProductId.Music2MeEditionEPH:
					return TormeraViewType.MusicRocket;
				case TormeraProductId.MRecorderStandard:
					return TormeraViewType.MusicRecorder;
				case TormeraProductId.Unknown:
					return TormeraViewType.Undefined;
				default:
					return TormeraViewType.TormeraOne;
			}
		}

		/// <summary>
		/// The product sold for an edition.
		/// </summary>
		public static TormeraProductId getProductForView(TormeraViewType view)
		{
			switch (view)
			{
				case TormeraViewType.Radiotracker: return TormeraProductId.RadioTrax;
				case TormeraViewType.Tunebite: return TormeraProductId.Tunebite;
				case TormeraViewType.Light: return TormeraProductId.Light;
				case TormeraViewType.Moviebox: return TormeraProductId.Movie2Me;
				case TormeraViewType.MusicRocket: return TormeraProductId.Music2Me;
				case TormeraViewType.MusicRecorder: return TormeraProductId.MRecorderStandard;
				default: return TormeraProductId.Tormera;
			}
		}
	}
}
