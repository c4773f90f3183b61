// Stand-in for the app's REST API and sign-in service: the in-memory store, loaded from seed.json.
using System.Text.Json;
using System.Text.Json.Serialization;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;

namespace ApiServer
{
    // Side data are public fields: the answers (Json.Options) write properties only, the seed (Json.Seed) reads fields too.
    public class SUser { public string SGID, First, Last, Email; public List<int> Sites = new(); public int Site; public string FullName => First + " " + Last; }
    public class SArea { public int ID, ParentID, SiteID; public string Name; }
    public class SRef { public int ID, Owner; public string Name, SGID; }
    public class SAction : MobileActionVM { public string St, Mgr, Loc; public double Days, End; public List<int> Pins = new(); public List<string> Subs = new(); }
    public class SMessage : MobileActionMessageVM { public double Days; }
    public class SComment : MobileCommentVM { public double Days; }
    public class SDoc : MobileDocumentVM { public List<int> Pins = new(); public List<string> Subs = new(); public byte[] Content; public bool Pending; public int Gen; public MemoryStream Upload; }
    public class SInd : MobileIndicatorVM { public int AreaID; public List<MobilePoste> Postes = new(); public List<string> Watchers = new(); public double Base, Amp; public int Dec = 1; }
    public class SNotif : MobileNotificationVM { public string User; public double Days; }

    public static class Json
    {
        public static readonly JsonSerializerOptions Options = Apply(new JsonSerializerOptions());
        public static readonly JsonSerializerOptions Seed = new JsonSerializerOptions(Options) { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip };

        public static JsonSerializerOptions Apply(JsonSerializerOptions o)
        {
            o.PropertyNamingPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.Converters.Add(new JsonStringEnumConverter());
            return o;
        }

        // A plain DTO copy of a stored record (side fields are not written).
        public static T Copy<T>(object x) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(x, x.GetType(), Options), Options);
    }

    public class Store
    {
        public const int Chunk = 3145728;
        public List<SUser> Users = new();
        public List<MobileSiteVM> Sites = new();
        public List<SArea> Areas = new();
        public List<MobileActionStatusVM> StatusTemplate = new();
        public List<SRef> Localisations = new(), Managers = new(), TeamLeaders = new();
        public List<SAction> Actions = new();
        public List<SMessage> Messages = new();
        public List<SComment> Comments = new();
        public List<SDoc> Documents = new();
        public List<SInd> Indicators = new();
        public List<SNotif> Notifications = new();
        public List<MobileIndicatorValueVM> Values = new();
        public Dictionary<int, List<MobileActionStatusVM>> Statuses = new();
        public string LatestVersion;
        public bool Mandatory;
        // Tokens are signed, so they stay valid across restarts of the server; a refresh token serves once.
        [JsonIgnore] public HashSet<string> UsedRefreshTokens = new();
        static readonly byte[] Key = System.Text.Encoding.UTF8.GetBytes("renvetec stand-in signing key");
        [JsonIgnore] public readonly SemaphoreSlim Gate = new(1);

        public static Store Load()
        {
            using var stream = typeof(Store).Assembly.GetManifestResourceStream("seed.json");
            var s = JsonSerializer.Deserialize<Store>(stream, Json.Seed);
            DateTime now = DateTime.Now, today = DateTime.Today;
            foreach (var site in s.Sites)
                s.Statuses[site.ID] = s.StatusTemplate.Select((t, i) => new MobileActionStatusVM { ID = site.ID * 10 + i + 1, Name = t.Name, Color = t.Color, IsAct = t.IsAct, IsCanceled = t.IsCanceled, IsDisplayed = t.IsDisplayed }).ToList();
            foreach (var a in s.Actions)
            {
                a.Status = s.Statuses[s.SiteOf(a.AreaID)].First(x => x.Name == a.St);
                var m = s.Managers.First(x => x.Name == a.Mgr);
                var l = s.Localisations.First(x => x.Name == a.Loc);
                a.Manager = new MobileManagerVM { ID = m.ID, Name = m.Name };
                a.Localisation = new MobileLocalisationVM { ID = l.ID, Name = l.Name };
                a.CreationDate = now.AddDays(-a.Days);
                a.EndDate = today.AddDays(a.End);
            }
            s.Messages.ForEach(m => { m.SendOn = now.AddDays(-m.Days); m.IsTag = m.Message.Contains("{{"); });
            s.Comments.ForEach(c => { c.Date = now.AddDays(-c.Days); c.IndicatorName ??= ""; });
            s.Notifications.ForEach(n => n.SendDate = now.AddDays(-n.Days));
            foreach (var d in s.Documents.Where(d => d.Gen > 0))
            {
                d.Content = new byte[d.Gen];
                for (int i = 0; i < d.Gen; i++)
                    d.Content[i] = (byte)(i % 251 ^ i >> 10 ^ d.ID);
                d.FileSize = d.Gen;
            }
            foreach (var c in s.Indicators.Where(c => c.Computed))
                c.OriginIDs.ForEach(o => s.Ind(o).ComputedIDs.Add(c.ID));
            foreach (var i in s.Indicators.Where(i => !i.Computed))
                for (int d = 14; d >= 1; d--)
                    foreach (var p in i.Postes)
                    {
                        int h = (i.ID * 7919 + d * 104729 + (int)p * 1299709) % 1000;
                        s.Values.Add(new MobileIndicatorValueVM(s.Values.Count + 1, i.ID, h % 10 == 3 ? null : Math.Max(0, Math.Round(i.Base + i.Amp * (h / 500.0 - 1), i.Dec)), p,
                            i.MandatoryComment || h % 7 == 0 ? "Checked by the shift" : null, false, today.AddDays(-d).AddHours((int)p * 6 + 4)) { TeamLeaderID = h % 2 == 0 ? null : s.Above(s.TeamLeaders, i.AreaID).FirstOrDefault()?.ID });
                    }
            foreach (var v in s.Values.ToList())
                s.Recompute(v.IndicatorID, v.Poste, v.RecordDateTime.Date);
            return s;
        }

        public static int Next<T>(List<T> list, Func<T, int> id) => list.Count == 0 ? 1 : list.Max(id) + 1;

        public (string Access, string Refresh) Issue(string sgid) => (Sign("access", sgid, 3600), Sign("refresh", sgid, 2592000));

        static string Sign(string kind, string sgid, int seconds)
        {
            string payload = $"{kind}.{sgid}.{DateTime.UtcNow.AddSeconds(seconds).Ticks}.{Guid.NewGuid():N}";
            return payload + "." + Signature(payload);
        }

        static string Signature(string payload) => Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(Key, System.Text.Encoding.UTF8.GetBytes(payload)));

        // The user of a valid, unexpired token of that kind, else null.
        public string Holder(string token, string kind)
        {
            int cut = token.LastIndexOf('.');
            string[] parts = token.Split('.');
            bool valid = cut > 0 && parts.Length == 5 && parts[0] == kind && Signature(token[..cut]) == token[(cut + 1)..]
                && long.TryParse(parts[2], out long expiry) && expiry > DateTime.UtcNow.Ticks;
            return valid ? parts[1] : null;
        }

        public SArea Area(int id) => Areas.FirstOrDefault(a => a.ID == id);
        public int SiteOf(int areaID) => Area(areaID).SiteID;
        public SDoc Doc(int id) => Documents.FirstOrDefault(d => d.ID == id);
        public SInd Ind(int id) => Indicators.FirstOrDefault(i => i.ID == id);
        public SUser User(string sgid) => Users.FirstOrDefault(u => u.SGID == sgid);

        // The area and its ancestors.
        public List<int> Up(int id)
        {
            var l = new List<int>();
            for (var a = Area(id); a != null; a = Area(a.ParentID))
                l.Add(a.ID);
            return l;
        }

        // The area and its descendants.
        public List<int> Down(int id) => Areas.Where(a => a.ParentID == id).SelectMany(a => Down(a.ID)).Prepend(id).ToList();

        // The records owned by the area or one of its ancestors.
        public IEnumerable<SRef> Above(List<SRef> l, int area) { var up = Up(area); return l.Where(x => up.Contains(x.Owner)); }

        public MobileAreaVM AreaVM(SArea a) => new MobileAreaVM { ID = a.ID, Name = a.Name, ParentID = a.ParentID, Site = Sites.First(s => s.ID == a.SiteID) };

        public bool Archived(SAction a) => (a.Status.IsAct || a.Status.IsCanceled) && a.EndDate < DateTime.Today;

        public int Inside(int folderID) => Documents.Count(d => d.FolderID == folderID || d.Pins.Contains(folderID));

        // Computed indicators hold the sum of their origins' values of the same poste and day.
        public void Recompute(int indicatorID, MobilePoste? poste, DateTime day)
        {
            foreach (var c in Indicators.Where(c => c.Computed && c.OriginIDs.Contains(indicatorID)))
            {
                var src = Values.Where(v => c.OriginIDs.Contains(v.IndicatorID) && v.Poste == poste && v.RecordDateTime.Date == day && v.Value != null).ToList();
                var x = Values.FirstOrDefault(v => v.IndicatorID == c.ID && v.Poste == poste && v.RecordDateTime.Date == day);
                if (src.Count == 0)
                    Values.Remove(x);
                else
                {
                    if (x == null)
                        Values.Add(x = new MobileIndicatorValueVM(Next(Values, v => v.ID), c.ID, null, poste, null, false, src[0].RecordDateTime));
                    x.Value = src.Sum(v => v.Value);
                }
                Recompute(c.ID, poste, day);
            }
        }

        public void Notify(IEnumerable<string> to, SUser by, string title, string text, MobileNotificationOrigin origin, int? entityID, string domain, MobileNotificationWarningLevel level = MobileNotificationWarningLevel.Info)
        {
            foreach (string sgid in to.Where(x => x != null && x != by.SGID).Distinct())
                Notifications.Add(new SNotif { ID = Next(Notifications, n => n.ID), User = sgid, Title = title, Description = text, Origin = origin, EntityID = entityID, OriginDomain = domain, WarningLevel = level, SendDate = DateTime.Now, Initials = $"{by.First[0]}{by.Last[0]}" });
        }
    }
}
