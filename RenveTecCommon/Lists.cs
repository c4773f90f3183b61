/*
 * Wrapper types that each hold one list of a view model from RenveTecCommon.Models, so a whole
 * collection travels as a single object. SiteAPICaller reads its site, user and action-status
 * lists as MobileSiteListVM, MobileUserListVM and MobileActionStatusListVM. Every list property
 * starts as an empty list, so a wrapper created with new can be iterated without a null check.
 */
using System.Collections.Generic;

namespace RenveTecCommon.Models
{
    public class MobileActionListVM
    {
        public List<MobileActionVM> Actions { get; set; } = new List<MobileActionVM>();
    }

    public class MobileActionMessageListVM
    {
        public List<MobileActionMessageVM> ActionMessages { get; set; } = new List<MobileActionMessageVM>();
    }

    public class MobileActionStatusListVM
    {
        /// <summary>
        /// Returned by SiteAPICaller.GetActionStatuses for one site; the property name is singular,
        /// unlike its siblings.
        /// </summary>
        public List<MobileActionStatusVM> ActionStatus { get; set; } = new List<MobileActionStatusVM>();
    }

    public class MobileAreaListVM
    {
        public List<MobileAreaVM> Areas { get; set; } = new List<MobileAreaVM>();
    }

    public class MobileLocalisationListVM
    {
        public List<MobileLocalisationVM> Localisations { get; set; } = new List<MobileLocalisationVM>();
    }

    public class MobileManagerListVM
    {
        public List<MobileManagerVM> Managers { get; set; } = new List<MobileManagerVM>();
    }

    public class MobileTeamLeaderListVM
    {
        public List<MobileTeamLeaderVM> TeamLeaders { get; set; } = new List<MobileTeamLeaderVM>();
    }

    public class MobileCommentListVM
    {
        public List<MobileCommentVM> Comments { get; set; } = new List<MobileCommentVM>();
    }

    public class MobileDocumentListVM
    {
        public List<MobileDocumentVM> Documents { get; set; } = new List<MobileDocumentVM>();
    }

    public class MobileDocumentPinListVM
    {
        /// <summary>
        /// Named DocumentsPin rather than following the plural pattern of the other wrappers.
        /// </summary>
        public List<MobileDocumentPinVM> DocumentsPin { get; set; } = new List<MobileDocumentPinVM>();
    }

    public class MobileIndicatorListVM
    {
        public List<MobileIndicatorVM> Indicators { get; set; } = new List<MobileIndicatorVM>();
    }

    public class MobileIndicatorValueListVM
    {
        public List<MobileIndicatorValueVM> Values { get; set; } = new List<MobileIndicatorValueVM>();
    }

    public class MobileNotificationListVM
    {
        public List<MobileNotificationVM> Notifications { get; set; } = new List<MobileNotificationVM>();
    }

    public class MobileSiteListVM
    {
        /// <summary>
        /// Filled by SiteAPICaller.GetUserSites.
        /// </summary>
        public List<MobileSiteVM> Sites { get; set; } = new List<MobileSiteVM>();
    }

    public class MobileUserListVM
    {
        /// <summary>
        /// Filled by SiteAPICaller.GetTaggableUsers; its entries are identified by SGID, not by an
        /// int ID.
        /// </summary>
        public List<MobileUserVM> Users { get; set; } = new List<MobileUserVM>();
    }
}
