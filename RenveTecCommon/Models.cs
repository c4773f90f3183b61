/*
 * View models exchanged with the server and bound by the app's pages. Several hold one another: an
 * action carries its status, manager and localisation, an area carries its site, and an indicator
 * carries its aggregation targets per scale. Values, comments and documents point back to an
 * indicator, area, comment or action by ID. The collections in MobileIndicatorVM start empty,
 * while the other object references start null.
 */
using System;
using System.Collections.Generic;
using RenveTecCommon.Enum;

namespace RenveTecCommon.Models
{
    public class MobileActionVM
    {
        public int ID { get; set; }
        public int AreaID { get; set; }
        /// <summary>
        /// Holds the whole status object, so a view can show its Name and Color without another
        /// lookup; it is null until set.
        /// </summary>
        public MobileActionStatusVM Status { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset end date reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime EndDate { get; set; }
        public string Creator { get; set; }
        public MobileManagerVM Manager { get; set; }
        public MobileLocalisationVM Localisation { get; set; }
        /// <summary>
        /// The domain name; DomainConstants holds one icon and colour for each of Safety, Quality,
        /// Cost, Delivery, People, Environment and All, read by name.
        /// </summary>
        public string Domain { get; set; }
        public int Priority { get; set; }
        public string ProblemDescription { get; set; }
        public string ActionDescription { get; set; }
        public string Comment { get; set; }
        public bool HasDocument { get; set; }
        public bool IsSubscribe { get; set; }
        public bool IsAttached { get; set; }
        public bool CanEdit { get; set; }
    }

    public class MobileActionStatusVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public bool IsAct { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// Views that show an item through ToString display the status name; a null Name gives
        /// null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class MobileActionMessageVM
    {
        public int ID { get; set; }
        public int ActionID { get; set; }
        public DateTime SendOn { get; set; }
        public string Author { get; set; }
        public string Message { get; set; }
        public bool IsTag { get; set; }
    }

    public class MobileCommentVM
    {
        public int ID { get; set; }
        public int AreaID { get; set; }
        public DateTime Date { get; set; }
        public string Creator { get; set; }
        public string Content { get; set; }
        public string IndicatorName { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Null when no shift is given, which is distinct from the explicit MobilePoste.None value.
        /// </summary>
        public MobilePoste? Poste { get; set; }
        public bool HasDocument { get; set; }
    }

    public class MobileDocumentVM
    {
        public int ID { get; set; }
        public int AreaID { get; set; }
        public int FolderID { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public MobileFileType FileType { get; set; }
        public long FileSize { get; set; }
        public string Domain { get; set; }
        public bool IsSubscribe { get; set; }
        public int ElementsInside { get; set; }
        public bool IsLinkValidated { get; set; }
        /// <summary>
        /// Set when the document is attached to a comment or an action; each is null when it is
        /// attached to none.
        /// </summary>
        public int? CommentID { get; set; }
        public int? ActionID { get; set; }
    }

    public class MobileDocumentPinVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string AreaName { get; set; }
    }

    public class MobileIndicatorVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Domain { get; set; }
        public bool IsWatch { get; set; }
        public MobileIndicatorFormat Format { get; set; }
        public MobileIndicatorDisplayMode DisplayMode { get; set; }
        public MobilePositiveWhen PositiveType { get; set; }
        /// <summary>
        /// Base target and limits; AggregationPeriodTargets can give other ones for each
        /// MobileAggregationScale.
        /// </summary>
        public double Target { get; set; }
        public double LowLimit { get; set; }
        public double HighLimit { get; set; }
        public double Tolerance { get; set; }
        /// <summary>
        /// Nullable, so the absence of a bound or a default value is kept apart from 0.
        /// </summary>
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public double? DefaultValue { get; set; }
        public bool IsAggregated { get; set; }
        /// <summary>
        /// IsAggregateEnableConverter allows an aggregation only when the chosen mode is in this
        /// list; an empty list allows none.
        /// </summary>
        public List<MobileAggregationMode> ActiveAggregationModes { get; set; } = new List<MobileAggregationMode>();
        public List<MobileAggregationPeriodTarget> AggregationPeriodTargets { get; set; } = new List<MobileAggregationPeriodTarget>();
        public bool Computed { get; set; }
        public List<int> OriginIDs { get; set; } = new List<int>();
        public List<int> ComputedIDs { get; set; } = new List<int>();
        public bool MandatoryComment { get; set; }
        public bool IsMultiValue { get; set; }
    }

    /// <summary>
    /// One target and limit pair for a single aggregation scale, such as Monthly.
    /// </summary>
    public class MobileAggregationPeriodTarget
    {
        public MobileAggregationScale Scale { get; set; }
        public double Target { get; set; }
        public double LowLimit { get; set; }
        public double HighLimit { get; set; }
    }

    public class MobileIndicatorValueVM
    {
        public int ID { get; set; }
        public int IndicatorID { get; set; }
        /// <summary>
        /// Null when nothing was recorded; NullIndicatorValueConverter then shows "-".
        /// </summary>
        public double? Value { get; set; }
        public MobilePoste? Poste { get; set; }
        public bool IsCurrent { get; set; }
        public string Comment { get; set; }
        public DateTime RecordDateTime { get; set; }
        public int? TeamLeaderID { get; set; }

        /// <summary>
        /// Kept beside the full constructor for code that creates an empty instance and then sets
        /// its properties.
        /// </summary>
        public MobileIndicatorValueVM()
        {
        }

        /// <summary>
        /// Sets every property except TeamLeaderID, which stays null.
        /// </summary>
        public MobileIndicatorValueVM(int id, int indicatorID, double? value, MobilePoste? poste, string comment, bool isCurrent, DateTime recordDateTime)
        {
            ID = id;
            IndicatorID = indicatorID;
            Value = value;
            Poste = poste;
            Comment = comment;
            IsCurrent = isCurrent;
            RecordDateTime = recordDateTime;
        }
    }

    public class MobileNotificationVM
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Initials { get; set; }
        public MobileNotificationOrigin Origin { get; set; }
        public string OriginDomain { get; set; }
        public MobileNotificationWarningLevel WarningLevel { get; set; }
        public DateTime SendDate { get; set; }
        public bool Read { get; set; }
        /// <summary>
        /// Nullable, so a notification can refer to no entity.
        /// </summary>
        public int? EntityID { get; set; }
    }

    public class MobileAreaVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ParentID { get; set; }
        public MobileSiteVM Site { get; set; }
    }

    public class MobileSiteVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string BusinessUnit { get; set; }
    }

    public class MobileLocalisationVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class MobileManagerVM
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class MobileTeamLeaderVM
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public MobileTeamLeaderVM()
        {
        }

        /// <summary>
        /// Shortcut constructor; the parameterless one remains for creation through property
        /// setters.
        /// </summary>
        public MobileTeamLeaderVM(int id, string name)
        {
            ID = id;
            Name = name;
        }
    }

    public class MobileUserVM
    {
        /// <summary>
        /// Users are identified by this string, not by an int ID like the other view models.
        /// </summary>
        public string SGID { get; set; }
        public string FullName { get; set; }
    }

    public class MobileLatestVersion
    {
        public string LatestVersion { get; set; }
        public bool Mandatory { get; set; }
    }

    /// <summary>
    /// Storage used and allowed for a site in megabytes, as returned by
    /// SiteAPICaller.GetDiskUsageForSiteInMb; for example, 250 / 1000 is a 25% share used.
    /// </summary>
    public class MobileSiteDiskUsage
    {
        public double UsedMb { get; set; }
        public double LimitMb { get; set; }
    }
}
