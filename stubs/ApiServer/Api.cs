// Stand-in for the app's REST API and sign-in service: the endpoints under /renvetec/api/.
using System.Text.RegularExpressions;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;

namespace ApiServer
{
    public static class Api
    {
        static readonly IResult Nil = Results.Text("[]", "application/json");

        static IResult J(object x) => x == null ? Nil : Results.Json(x);

        static SUser U(HttpContext c) => (SUser)c.Items["u"];

        static List<int> Ids(HttpContext c, string name) => c.Request.Query[name].Select(int.Parse).ToList();

        public static void Map(WebApplication app, Store s)
        {
            // One request at a time; every path but auth/ and token/ needs a valid bearer token.
            app.Use(async (c, next) =>
            {
                await s.Gate.WaitAsync();
                try
                {
                    string path = c.Request.Path.Value, auth = c.Request.Headers.Authorization.ToString();
                    if (!path.StartsWith("/renvetec/api/auth/") && !path.StartsWith("/renvetec/api/token/"))
                    {
                        string sgid = auth.StartsWith("Bearer ") ? s.Holder(auth[7..], "access") : null;
                        if (sgid == null)
                        {
                            c.Response.StatusCode = 401;
                            return;
                        }
                        c.Items["u"] = s.User(sgid);
                    }
                    await next();
                }
                finally
                {
                    s.Gate.Release();
                }
            });
            var g = app.MapGroup("/renvetec/api");

            // Sign-in, tokens, user, version
            g.MapGet("auth/login", (string redirect_uri) =>
            {
                var (access, refresh) = s.Issue(s.Users[0].SGID);
                return Results.Redirect($"{redirect_uri}{(redirect_uri.Contains('?') ? '&' : '?')}access_token={access}&refresh_token={refresh}&expires_in=3600&refresh_expires_in=2592000");
            });
            g.MapPost("token/refresh", (Dictionary<string, string> body) =>
            {
                string sgid = body.TryGetValue("refresh_token", out string old) && old != null ? s.Holder(old, "refresh") : null;
                if (sgid == null || !s.UsedRefreshTokens.Add(old))
                    return Results.StatusCode(401);
                var (access, refresh) = s.Issue(sgid);
                return Results.Json(new { token = access, expires = 3600, refresh_token = refresh, refresh_expires = 2592000 });
            });
            g.MapGet("users/me", (HttpContext c) =>
            {
                var u = U(c);
                return Results.Json(new { stGoSGI = u.SGID, given_name = u.First, family_name = u.Last, name = u.FullName, email = u.Email });
            });
            g.MapGet("versions/latest", () => J(new MobileLatestVersion { LatestVersion = s.LatestVersion, Mandatory = s.Mandatory }));

            // Sites and areas
            MobileSiteVM Site(int id) => s.Sites.FirstOrDefault(x => x.ID == id);
            g.MapGet("sites", (HttpContext c) => J(new MobileSiteListVM { Sites = s.Sites.Where(x => U(c).Sites.Contains(x.ID)).ToList() }));
            g.MapGet("sites/current", (HttpContext c) => J(Site(U(c).Site)));
            g.MapGet("sites/{id:int}", (int id) => J(Site(id)));
            g.MapGet("sites/{id:int}/diskUsage", (int id) => J(new MobileSiteDiskUsage { UsedMb = s.Documents.Where(d => s.SiteOf(d.AreaID) == id).Sum(d => d.Content?.Length ?? 0) / 1048576.0, LimitMb = 1024 }));
            g.MapGet("sites/{id:int}/taggableUsers", (int id) => J(new MobileUserListVM { Users = s.Users.Where(u => u.Sites.Contains(id)).Select(u => new MobileUserVM { SGID = u.SGID, FullName = u.FullName }).ToList() }));
            g.MapGet("sites/{id:int}/actionStatuses", (int id) => J(s.Statuses.TryGetValue(id, out var l) ? new MobileActionStatusListVM { ActionStatus = l } : null));
            g.MapGet("sites/{id:int}/areas", (HttpContext c, int id) =>
            {
                var u = U(c);
                if (id == -1)
                    id = u.Site;
                else if (Site(id) != null)
                    u.Site = id;
                return J(new MobileAreaListVM { Areas = s.Areas.Where(a => a.SiteID == id).Select(s.AreaVM).ToList() });
            });
            g.MapGet("areas/{id:int}", (int id) => J(s.Area(id) is SArea a ? s.AreaVM(a) : null));
            List<SRef> Locs(int area) => s.Above(s.Localisations, area).ToList();
            List<SRef> Mgrs(int area) => s.Managers.Where(m => m.Owner == s.SiteOf(area)).ToList();
            g.MapGet("areas/{id:int}/localisations", (int id) => J(new MobileLocalisationListVM { Localisations = Locs(id).Select(l => new MobileLocalisationVM { ID = l.ID, Name = l.Name }).ToList() }));
            g.MapGet("areas/{id:int}/managers", (int id) => J(new MobileManagerListVM { Managers = Mgrs(id).Select(m => new MobileManagerVM { ID = m.ID, Name = m.Name }).ToList() }));
            g.MapGet("areas/{id:int}/teamLeaders", (int id) => J(new MobileTeamLeaderListVM { TeamLeaders = s.Above(s.TeamLeaders, id).Select(t => new MobileTeamLeaderVM(t.ID, t.Name)).ToList() }));

            // Actions and their messages
            SAction Act(int id) => s.Actions.FirstOrDefault(x => x.ID == id);
            MobileActionVM ActView(SAction x, SUser u, List<int> here)
            {
                var v = Json.Copy<MobileActionVM>(x);
                v.IsAttached = !here.Contains(x.AreaID) && x.Pins.Any(here.Contains);
                v.HasDocument = s.Documents.Any(d => d.ActionID == x.ID);
                v.IsSubscribe = x.Subs.Contains(u.SGID);
                v.CanEdit = x.Creator == u.FullName || s.Managers.Any(m => m.ID == x.Manager.ID && m.SGID == u.SGID);
                return v;
            }
            SRef Pick(List<SRef> l, int? id, string name) => l.FirstOrDefault(x => x.ID == id) ?? l.FirstOrDefault(x => x.Name == name) ?? l.First();
            // Copies the app's fields onto a stored action; true when the status changed.
            bool Fill(SAction x, MobileActionVM b, HttpContext c)
            {
                var statuses = s.Statuses[s.SiteOf(x.AreaID)];
                var st = statuses.FirstOrDefault(y => y.ID == b.Status?.ID) ?? statuses.FirstOrDefault(y => y.Name == b.Status?.Name) ?? statuses[0];
                var m = Pick(Mgrs(x.AreaID), b.Manager?.ID, b.Manager?.Name);
                var l = Pick(Locs(x.AreaID), b.Localisation?.ID, b.Localisation?.Name);
                bool changed = x.Status != null && x.Status.ID != st.ID;
                x.Status = st;
                x.Manager = new MobileManagerVM { ID = m.ID, Name = m.Name };
                x.Localisation = new MobileLocalisationVM { ID = l.ID, Name = l.Name };
                x.Creator = b.Creator ?? x.Creator ?? U(c).FullName;
                x.ProblemDescription = b.ProblemDescription;
                x.ActionDescription = b.ActionDescription;
                x.Comment = b.Comment;
                x.Domain = b.Domain ?? x.Domain ?? "Safety";
                x.Priority = Math.Clamp(b.Priority, 1, 4);
                if (b.EndDate != default)
                    x.EndDate = b.EndDate;
                x.Pins = Ids(c, "pinnedAreaIDs").Where(p => p != x.AreaID).ToList();
                return changed;
            }
            g.MapGet("areas/{a:int}/actions", (HttpContext c, int a, bool includeArchive = false) =>
            {
                var here = Ids(c, "subAreaIDs").Append(a).ToList();
                return J(new MobileActionListVM { Actions = s.Actions.Where(x => (here.Contains(x.AreaID) || x.Pins.Any(here.Contains)) && (includeArchive || !s.Archived(x))).Select(x => ActView(x, U(c), here)).ToList() });
            });
            g.MapGet("areas/{a:int}/actions/{id:int}", (HttpContext c, int a, int id) => J(Act(id) is SAction x ? ActView(x, U(c), new List<int> { a }) : null));
            g.MapGet("actions/{id:int}/pinnedAreas", (int id) => J(Act(id) is SAction x ? new MobileAreaListVM { Areas = x.Pins.Select(p => s.AreaVM(s.Area(p))).ToList() } : null));
            g.MapPost("areas/{a:int}/actions", (HttpContext c, int a, MobileActionVM b) =>
            {
                if (string.IsNullOrWhiteSpace(b.ProblemDescription) || s.Area(a) == null)
                    return Results.BadRequest();
                var u = U(c);
                var x = new SAction { ID = Store.Next(s.Actions, y => y.ID), AreaID = a, CreationDate = DateTime.Now, EndDate = DateTime.Today.AddDays(14), Subs = { u.SGID } };
                Fill(x, b, c);
                s.Actions.Add(x);
                s.Notify(new[] { s.Managers.First(m => m.ID == x.Manager.ID).SGID }, u, "NewActionAssigned", x.ProblemDescription, MobileNotificationOrigin.Action, x.ID, x.Domain);
                return Results.Json(x.ID);
            });
            g.MapPut("areas/{a:int}/actions/{id:int}", (HttpContext c, int id, MobileActionVM b) =>
            {
                var x = Act(id);
                if (x == null || string.IsNullOrWhiteSpace(b.ProblemDescription))
                    return Results.BadRequest();
                if (Fill(x, b, c))
                {
                    s.Messages.Add(new SMessage { ID = Store.Next(s.Messages, m => m.ID), ActionID = id, Author = "IXRORIO", IsTag = true, Message = "{{" + x.Status.Name + "}}", SendOn = DateTime.Now });
                    s.Notify(x.Subs, U(c), "ActionStatusChanged", x.ProblemDescription, MobileNotificationOrigin.Workflow, id, x.Domain, MobileNotificationWarningLevel.Success);
                }
                return Results.Json(id);
            });
            g.MapGet("areas/{a:int}/actions/{id:int}/messages", (int id) => J(Act(id) == null ? null : new MobileActionMessageListVM { ActionMessages = s.Messages.Where(m => m.ActionID == id).OrderBy(m => m.SendOn).ToList<MobileActionMessageVM>() }));
            g.MapGet("areas/{a:int}/actions/{id:int}/messages/{mid:int}", (int mid) => J(s.Messages.FirstOrDefault(m => m.ID == mid)));
            g.MapPost("areas/{a:int}/actions/{id:int}/messages", (HttpContext c, int id, MobileActionMessageVM b) =>
            {
                var x = Act(id);
                if (x == null || string.IsNullOrWhiteSpace(b.Message))
                    return Results.BadRequest();
                var tagged = new List<string>();
                // {{SGID}} becomes {{First_Last}}, which the app shows as "First Last".
                string text = Regex.Replace(b.Message, @"\{\{(\w+)\}\}", t =>
                {
                    var user = s.User(t.Groups[1].Value);
                    if (user == null)
                        return t.Value;
                    tagged.Add(user.SGID);
                    return "{{" + user.First + "_" + user.Last + "}}";
                });
                var m = new SMessage { ID = Store.Next(s.Messages, y => y.ID), ActionID = id, Author = b.Author ?? U(c).FullName, Message = text, IsTag = text.Contains("{{"), SendOn = DateTime.Now };
                s.Messages.Add(m);
                s.Notify(tagged, U(c), "NewChatMessage", text, MobileNotificationOrigin.Chat, id, x.Domain);
                return Results.Json(m.ID);
            });

            // Comments
            MobileCommentVM ComView(SComment x)
            {
                var v = Json.Copy<MobileCommentVM>(x);
                v.HasDocument = s.Documents.Any(d => d.CommentID == x.ID);
                return v;
            }
            g.MapGet("areas/{a:int}/comments", (HttpContext c, int a, DateTime startDate, DateTime endDate) =>
            {
                var here = Ids(c, "subAreaIDs").Append(a).ToList();
                return J(new MobileCommentListVM { Comments = s.Comments.Where(x => here.Contains(x.AreaID) && x.Date >= startDate.Date && x.Date < endDate.Date.AddDays(1)).OrderByDescending(x => x.Date).Select(ComView).ToList() });
            });
            g.MapGet("areas/{a:int}/comments/{id:int}", (int id) => J(s.Comments.FirstOrDefault(x => x.ID == id) is SComment x ? ComView(x) : null));
            g.MapPost("areas/{a:int}/comments", (HttpContext c, int a, MobileCommentVM b) =>
            {
                if (string.IsNullOrWhiteSpace(b.Content) || b.Domain == null || s.Area(a) == null)
                    return Results.BadRequest();
                var u = U(c);
                var x = new SComment { ID = Store.Next(s.Comments, y => y.ID), AreaID = a, Date = DateTime.Now, Creator = u.FullName, Content = b.Content, Domain = b.Domain, Poste = b.Poste, IndicatorName = b.IndicatorName ?? "" };
                s.Comments.Add(x);
                s.Notify(s.Users.Where(y => y.Sites.Contains(s.SiteOf(a))).Select(y => y.SGID), u, "NewComment", x.Content, MobileNotificationOrigin.Comment, x.ID, x.Domain);
                return Results.Json(x.ID);
            });
            g.MapPut("areas/{a:int}/comments/{id:int}", (int a, int id, MobileCommentVM b) =>
            {
                var x = s.Comments.FirstOrDefault(y => y.ID == id);
                if (x == null || string.IsNullOrWhiteSpace(b.Content) || s.Area(a) == null)
                    return Results.BadRequest();
                x.Content = b.Content;
                x.Domain = b.Domain ?? x.Domain;
                x.AreaID = a;
                return Results.Json(id);
            });

            // Documents
            MobileDocumentVM DocView(SDoc d, SUser u)
            {
                var v = Json.Copy<MobileDocumentVM>(d);
                v.IsSubscribe = d.Subs.Contains(u.SGID);
                v.ElementsInside = s.Inside(d.ID);
                return v;
            }
            g.MapGet("areas/{a:int}/documents", (HttpContext c, int a, int folderID = -1, bool isActionsFolder = false, bool isCommentsFolder = false, int actionID = -1, int commentID = -1) =>
            {
                var l = s.Documents.Where(d => !d.Pending && (actionID > 0 ? d.ActionID == actionID
                    : commentID > 0 ? d.CommentID == commentID
                    : isActionsFolder ? d.AreaID == a && d.ActionID != null
                    : isCommentsFolder ? d.AreaID == a && d.CommentID != null
                    : folderID == -1 ? d.AreaID == a && d.FolderID == -1 && d.ActionID == null && d.CommentID == null
                    : d.FolderID == folderID || d.Pins.Contains(folderID)));
                return J(new MobileDocumentListVM { Documents = l.OrderBy(d => d.FileType != MobileFileType.Folder).ThenBy(d => d.Name).Select(d => DocView(d, U(c))).ToList() });
            });
            g.MapGet("areas/{a:int}/documents/{id:int}", (HttpContext c, int id) => J(s.Doc(id) is SDoc d ? DocView(d, U(c)) : null));
            g.MapGet("areas/{a:int}/documents/{id:int}/pathFromRoot", (HttpContext c, int id) =>
            {
                var l = new List<MobileDocumentVM>();
                for (var d = s.Doc(id); d != null; d = s.Doc(d.FolderID))
                    l.Insert(0, DocView(d, U(c)));
                return J(new MobileDocumentListVM { Documents = l });
            });
            g.MapGet("areas/{a:int}/documents/{id:int}/size", (int id) => J(s.Doc(id) is SDoc d ? d.Content?.Length ?? (int)d.FileSize : null));
            g.MapGet("areas/{a:int}/documents/folderTree", (int a) =>
            {
                var down = s.Down(a);
                return J(new MobileDocumentPinListVM { DocumentsPin = s.Documents.Where(d => d.FileType == MobileFileType.Folder && down.Contains(d.AreaID)).Select(d => new MobileDocumentPinVM { ID = d.ID, Name = d.Name, AreaName = s.Area(d.AreaID).Name }).ToList() });
            });
            g.MapPost("areas/{a:int}/documents", (HttpContext c, int a, MobileDocumentVM b) =>
            {
                if (string.IsNullOrWhiteSpace(b.Name) || s.Area(a) == null)
                    return Results.BadRequest();
                var d = Json.Copy<SDoc>(b);
                d.ID = Store.Next(s.Documents, y => y.ID);
                d.AreaID = a;
                d.Pins = Ids(c, "foldersToUploadIDs").Where(f => f != d.FolderID).ToList();
                string stem = Path.GetFileNameWithoutExtension(b.Name), ext = Path.GetExtension(b.Name);
                for (int n = 2; s.Documents.Any(y => y.AreaID == a && y.FolderID == d.FolderID && y.Name == d.Name); n++)
                    d.Name = $"{stem} ({n}){ext}";
                d.IsLinkValidated = (d.FileType == MobileFileType.Link || d.FileType == MobileFileType.Youtube) && Uri.TryCreate(d.FilePath, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http");
                d.Pending = d.FileType is MobileFileType.Doc or MobileFileType.Image or MobileFileType.Vector;
                s.Documents.Add(d);
                s.Notify(d.Pins.Append(d.FolderID).SelectMany(f => s.Doc(f)?.Subs ?? new List<string>()), U(c), "NewDocument", d.Name, MobileNotificationOrigin.Document, d.ID, d.Domain);
                return Results.Json(d.ID);
            });
            g.MapPut("areas/{a:int}/documents/{id:int}/subscribe", (HttpContext c, int id) =>
            {
                var d = s.Doc(id);
                if (d == null)
                    return Results.NotFound();
                if (!d.Subs.Remove(U(c).SGID))
                    d.Subs.Add(U(c).SGID);
                return Results.Json(id);
            });
            g.MapDelete("areas/{a:int}/documents/{id:int}/{mode}", (int a, int id, MobileDeleteMode mode) =>
            {
                var d = s.Doc(id);
                if (d == null || d.FileType == MobileFileType.Folder && s.Inside(id) > 0)
                    return Results.Json(false);
                if (mode == MobileDeleteMode.OnlyView)
                {
                    d.Pins.RemoveAll(p => s.Doc(p)?.AreaID == a);
                    if (d.AreaID != a)
                        return Results.Json(true);
                    if (d.Pins.Count > 0)
                    {
                        var f = s.Doc(d.Pins[0]);
                        d.FolderID = f.ID;
                        d.AreaID = f.AreaID;
                        d.Pins.RemoveAt(0);
                        return Results.Json(true);
                    }
                }
                s.Documents.Remove(d);
                return Results.Json(true);
            });

            // Chunked upload and download (3 MiB chunks)
            g.MapPost("areas/{a:int}/requestForUpload", (int a, MobileDocumentVM b) =>
            {
                var d = s.Documents.Where(x => x.Pending && (x.Name == b.Name || Path.GetFileNameWithoutExtension(x.Name) == b.Name)).OrderBy(x => x.AreaID != a).ThenByDescending(x => x.ID).FirstOrDefault();
                if (d == null)
                    return Results.NotFound();
                d.Upload = new MemoryStream();
                return Results.Json($"uploads/{d.ID}?isLast={{0}}");
            });
            g.MapPost("uploads/{id:int}", async (HttpContext c, int id, bool isLast) =>
            {
                var d = s.Doc(id);
                if (d?.Upload == null)
                    return Results.NotFound();
                await c.Request.Body.CopyToAsync(d.Upload);
                if (isLast)
                {
                    d.Content = d.Upload.ToArray();
                    d.FileSize = d.Content.Length;
                    d.Pending = false;
                    d.Upload = null;
                }
                return Results.Json(true);
            });
            g.MapGet("areas/{a:int}/requestForDownload/{id:int}", (int id) => s.Doc(id)?.Content == null ? Results.NotFound() : Results.Json($"downloads/{id}?offset={{0}}"));
            g.MapGet("downloads/{id:int}", (int id, int offset = 0) =>
            {
                var bytes = s.Doc(id)?.Content;
                if (bytes == null || offset < 0 || offset > bytes.Length)
                    return Results.NotFound();
                return Results.Bytes(bytes.AsSpan(offset, Math.Min(Store.Chunk, bytes.Length - offset)).ToArray(), "application/octet-stream");
            });

            // Indicators and values
            MobileIndicatorValueListVM ValueList(IEnumerable<MobileIndicatorValueVM> l) => new MobileIndicatorValueListVM { Values = l.ToList() };
            MobileIndicatorVM IndView(SInd i, SUser u)
            {
                var v = Json.Copy<MobileIndicatorVM>(i);
                v.IsWatch = i.Watchers.Contains(u.SGID);
                return v;
            }
            g.MapGet("areas/{a:int}/indicators", (HttpContext c, int a) => J(new MobileIndicatorListVM { Indicators = s.Indicators.Where(i => i.AreaID == a).Select(i => IndView(i, U(c))).ToList() }));
            g.MapGet("areas/{a:int}/indicatorsFromIDs", (HttpContext c) =>
            {
                var ids = Ids(c, "indicatorIDs");
                return J(new MobileIndicatorListVM { Indicators = s.Indicators.Where(i => ids.Contains(i.ID)).Select(i => IndView(i, U(c))).ToList() });
            });
            g.MapGet("areas/{a:int}/values", (HttpContext c, DateTime endDate, MobileAggregationScale currentPeriod, bool isCalendar) =>
            {
                DateTime end = endDate.Date;
                DateTime start = currentPeriod switch
                {
                    MobileAggregationScale.Day => end,
                    MobileAggregationScale.Weekly => isCalendar ? end.AddDays(-(((int)end.DayOfWeek + 6) % 7)) : end.AddDays(-6),
                    MobileAggregationScale.Monthly => isCalendar ? new DateTime(end.Year, end.Month, 1) : end.AddMonths(-1).AddDays(1),
                    MobileAggregationScale.Yearly => isCalendar ? new DateTime(end.Year, 1, 1) : end.AddYears(-1).AddDays(1),
                    _ => DateTime.MinValue,
                };
                var ids = Ids(c, "indicatorIDs");
                var l = s.Values.Where(v => ids.Contains(v.IndicatorID) && v.RecordDateTime.Date >= start && v.RecordDateTime.Date <= end).Select(v =>
                {
                    var x = Json.Copy<MobileIndicatorValueVM>(v);
                    x.IsCurrent = v.RecordDateTime.Date == end;
                    return x;
                }).ToList();
                // Empty current slots, so the app shows every poste and offers a new value.
                foreach (var i in s.Indicators.Where(i => ids.Contains(i.ID)))
                    foreach (var p in i.Postes.Where(p => !l.Any(v => v.IndicatorID == i.ID && v.Poste == p && v.IsCurrent)))
                        l.Add(new MobileIndicatorValueVM(-1, i.ID, null, p, null, true, end));
                // In shift order, as the app lists a card's shifts in the order they arrive; OrderBy is stable.
                return J(ValueList(l.OrderBy(v => v.Poste)));
            });
            g.MapGet("areas/{a:int}/indicator/{i:int}/relationValues", (int i, MobilePoste poste, DateTime date) =>
            {
                var ind = s.Ind(i);
                if (ind == null)
                    return Nil;
                var ids = ind.Computed ? ind.OriginIDs : new List<int> { i };
                // Values of indicators in h or min are sent in seconds.
                return J(ValueList(s.Values.Where(v => ids.Contains(v.IndicatorID) && v.Poste == poste && v.RecordDateTime.Date == date.Date).Select(v =>
                {
                    var x = Json.Copy<MobileIndicatorValueVM>(v);
                    string unit = s.Ind(v.IndicatorID).Unit;
                    x.Value *= unit == "h" ? 3600 : unit == "min" ? 60 : 1;
                    return x;
                })));
            });
            g.MapPut("areas/{a:int}/indicator/{i:int}/value/{v:int}", (int i, int v, MobileIndicatorValueVM b) =>
            {
                var ind = s.Ind(i);
                if (ind == null || ind.Computed || ind.MandatoryComment && string.IsNullOrWhiteSpace(b.Comment))
                    return Results.BadRequest();
                var poste = b.Poste ?? ind.Postes.FirstOrDefault();
                // v <= 0 creates, or updates the value already stored for that poste and day.
                var x = s.Values.FirstOrDefault(y => y.IndicatorID == i && (v > 0 ? y.ID == v : y.Poste == poste && y.RecordDateTime.Date == b.RecordDateTime.Date));
                if (x == null)
                    s.Values.Add(x = new MobileIndicatorValueVM { ID = Store.Next(s.Values, y => y.ID), IndicatorID = i });
                var (oldPoste, oldDay) = (x.Poste, x.RecordDateTime.Date);
                x.Value = b.Value;
                x.Poste = poste;
                x.Comment = b.Comment;
                x.RecordDateTime = b.RecordDateTime;
                x.TeamLeaderID = b.TeamLeaderID == -1 ? null : b.TeamLeaderID;
                s.Recompute(i, oldPoste, oldDay);
                s.Recompute(i, x.Poste, x.RecordDateTime.Date);
                return Results.Json(x.ID);
            });
            g.MapDelete("areas/{a:int}/indicator/{i:int}/value/{v:int}", (int i, int v) =>
            {
                var x = s.Values.FirstOrDefault(y => y.ID == v && y.IndicatorID == i);
                if (x == null || s.Ind(i).Computed)
                    return Results.BadRequest();
                s.Values.Remove(x);
                s.Recompute(i, x.Poste, x.RecordDateTime.Date);
                return Results.Json(v);
            });

            // Notifications
            MobileNotificationListVM Notes(SUser u) => new MobileNotificationListVM { Notifications = s.Notifications.Where(n => n.User == u.SGID).OrderByDescending(n => n.SendDate).ToList<MobileNotificationVM>() };
            SNotif Note(HttpContext c, int id) => s.Notifications.FirstOrDefault(n => n.ID == id && n.User == U(c).SGID);
            g.MapGet("notifications", (HttpContext c) => J(Notes(U(c))));
            g.MapGet("notifications/{id:int}", (HttpContext c, int id) => J(Note(c, id)));
            g.MapPut("notifications/readAll", (HttpContext c) =>
            {
                var l = Notes(U(c));
                l.Notifications.ForEach(n => n.Read = true);
                return J(l);
            });
            g.MapPut("notifications/{id:int}/read", (HttpContext c, int id) =>
            {
                var n = Note(c, id);
                if (n == null)
                    return Results.NotFound();
                n.Read = true;
                return Results.Json(id);
            });
        }
    }
}
