/*
 * Declares an empty class that has only a parameterless constructor.
 */
namespace IxroVex
{
	public class FrequentArtistsPlaceHolder
	{
		public FrequentArtistsPlaceHolder()
		{ }
	}
}
