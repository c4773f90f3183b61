/*
 * Enumerations shared by the common view models and the app's converters; the default value of
 * each is its first member, such as MobilePoste.None or MobileFileType.Folder.
 */
namespace RenveTecCommon.Enum
{
    public enum MobileNotificationOrigin { D, AO, NC, Document, Comment, CommentReply, Chat, Workflow, Action, AreaTask, Dashboard }

    public enum MobileAggregationMode { Cumul, Average, Min, Max, Count }

    public enum MobileAggregationScale { Day, Weekly, Monthly, Yearly, AllTime }

    public enum MobilePoste { None, Morning, Afternoon, Night }

    /// <summary>
    /// The member names, lowercase library included, match the field prefixes in FileConstants,
    /// whose icons are looked up by name.
    /// </summary>
    public enum MobileFileType { Folder, Doc, Image, Vector, Link, Youtube, TableBinder, library }

    public enum MobileDeleteMode { OnlyView, AllFolders, PCS }

    public enum MobilePositiveWhen { Top, Bottom, Interval, Never }

    public enum MobileIndicatorFormat { Number, Percentage }

    public enum MobileIndicatorDisplayMode { Shift, DayPerMonth }

    public enum MobileNotificationWarningLevel { Info, Success, Warning, Critical }
}
