/*
 * Holds six integer split-point settings with defaults; every field is public and writable.
 */
namespace IxroVex {
public class SplitPointOptions {
	public int xs_search_window_1 = 2000;
	public int xs_search_window_2 = 2000;
	public int xs_padding_1 = 0;
	public int xs_padding_2 = 0;
	public int xs_offset = 0;
	public int xs_silence_length = 750;
}
}
