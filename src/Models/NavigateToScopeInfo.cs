/*
 * Describes where a notification should lead: its origin, area, entity and flags, with Tab derived
 * from the origin on each read. AreaID and EntityID default to -1, and the constructor sets both
 * from its arguments.
 */
using RenveTec.Logic.Enum;
using RenveTecCommon.Enum;

namespace RenveTec.Models
{
    public class NavigateToScopeInfo
    {
        public MobileNotificationOrigin Origin { get; set; }
        public int AreaID { get; set; } = -1;
        public bool ShouldReloadData { get; set; } = false;
        public int EntityID { get; set; }= -1;
        public bool IsArchived { get; set; } = false;
        public bool IsInCommentFolder { get; set; } = false;
        public bool IsInActionFolder { get; set; } = false;

        public TabAvailable Tab
        {
            get
            {
                // D and CommentReply open Comments; AO, NC, Action, AreaTask, Chat and Workflow open
                // Actions; Document opens Documents; every other origin falls back to the Dashboard.
                switch (Origin)
                {
                    case MobileNotificationOrigin.D:
                    case MobileNotificationOrigin.CommentReply:
                        return TabAvailable.Comments;

                    case MobileNotificationOrigin.AO:
                    case MobileNotificationOrigin.NC:
                    case MobileNotificationOrigin.Action:
                    case MobileNotificationOrigin.AreaTask:
                    case MobileNotificationOrigin.Chat:
                    case MobileNotificationOrigin.Workflow:
                        return TabAvailable.Actions;

                    case MobileNotificationOrigin.Document:
                        return TabAvailable.Documents;

                    default:
                        return TabAvailable.Dashboard;
                }
            }
        }

        public NavigateToScopeInfo(MobileNotificationOrigin origin, int areaID, int entityID, bool isArchived = false, bool isInCommentFolder = false, bool isInActionFolder = false)
        {
            Origin = origin;
            AreaID = areaID;
            EntityID = entityID;
            IsArchived = isArchived;
            // The comment and action folder flags are kept only for Document origins. They are
            // forced to false for every other origin, whatever the caller passes.
            IsInCommentFolder = origin == MobileNotificationOrigin.Document ? isInCommentFolder : false;
            IsInActionFolder = origin == MobileNotificationOrigin.Document ? isInActionFolder : false;
        }
    }
}
