namespace RenveTec.Logic.Enum
{
    /// <summary>
    /// The main tabs, in the order of MainTabPage (the value is the tab index).
    /// </summary>
    public enum TabAvailable
    {
        Dashboard,
        Comments,
        Actions,
        Documents
    }

    public enum TreatmentType
    {
        Create,
        Edit,
        Update,
        Delete
    }

    /// <summary>
    /// A job waits until its owner marks it Ready; the queue runs Ready jobs one at a time.
    /// </summary>
    public enum TreatmentStatus
    {
        Waiting,
        Ready,
        OnGoing,
        Done,
        Failed
    }

    public enum ValueState
    {
        None,
        Good,
        Average,
        Bad
    }

    /// <summary>
    /// Each name is also the MobileActionVM property the filter reads.
    /// </summary>
    public enum ActionFilterType
    {
        Status,
        Priority,
        Manager,
        Localisation,
        Creator
    }

    /// <summary>
    /// Each name is also the MobileCommentVM property the filter reads.
    /// </summary>
    public enum CommentFilterType
    {
        Creator,
        IndicatorName
    }
}
