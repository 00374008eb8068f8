namespace IxroVex
{
    /// <summary>
    /// Layout of the radio station list: one column, or two columns with the left side list.
    /// </summary>
    public enum eColumnLayoutView
    {
        layout_1_column = 0,
        layout_2_columns = 1
    }
}
