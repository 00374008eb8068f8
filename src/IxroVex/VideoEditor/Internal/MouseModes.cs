namespace IxroVex.VideoEditor.Internal
{
    /// <summary>
    /// None is the default, meaning no mouse action is in progress.
    /// </summary>
    public enum MouseModes 
    {
        None,

        /// <summary> Begin/End interval marker is selected. </summary>
        ChangePosition,
        /// <summary> All pointer is selected (whole interval is selected). </summary>
        Move,
        /// <summary> User changes interval. </summary>
        MoveInterval,
        /// <summary> User draws interval. </summary>
        NewInterval,
    }
}
