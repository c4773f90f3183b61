/*
 * Drives the Documents tab end to end through an AppSession: each test signs in, switches to the
 * fourth tab, taps rendered views and waits on view-model state and on the test server's store.
 * Small helpers cast a page to its DocumentsVM, find collection items by their binding context,
 * open a folder, open the tools popup and delete with a queued sheet answer. Jobs are watched
 * through the shared TreatmentQueueVM, and OnJobs only sees jobs queued after it is called, so
 * Progress and other hooks must be set up before the tap that queues the job. Assertions then
 * compare the queue's statuses, the store's documents, the bytes of the files written and the
 * paths or links opened.
 */
using RenveTec.Host;
using RenveTec.Logic.Enum;
using RenveTec.Models;
using RenveTec.ViewModels;
using RenveTec.ViewModels.Documents;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views.Documents;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace RenveTec.Tests
{
    /// <summary>
    /// The Documents tab: browsing, the document tools, creation and the job queue.
    /// </summary>
    public class DocumentsTests
    {
        /// <summary>
        /// Read through the GlobalUserVM singleton on each access, so it always gives the queue
        /// instance the current session holds.
        /// </summary>
        static TreatmentQueueVM Queue => GlobalUserVM.Instance.TreatmentQueueVMInstance;

        /// <summary>
        /// A direct cast, so it throws if the page is bound to anything other than a DocumentsVM.
        /// </summary>
        static DocumentsVM Vm(Page page) => (DocumentsVM)page.BindingContext;

        /// <summary>
        /// Keeps display order, so every assertion on these IDs also checks the order of the list.
        /// </summary>
        static int[] Ids(Page page) => Vm(page).Documents.Select(d => d.VM.ID).ToArray();

        /// <summary>
        /// Takes the last match in Descendants order and throws when no label has that text, so a
        /// missing control fails here and not at a later wait.
        /// </summary>
        static Label Glyph(Element within, string text) => AppHost.Descendants(within).OfType<Label>().Last(l => l.Text == text);

        /// <summary>
        /// Realize builds the item views of the named collection, and First throws when no item's
        /// binding context matches.
        /// </summary>
        static View Item(Page page, string collection, Func<object, bool> match) =>
            AppHost.Realize(page.FindByName<CollectionView>(collection)).First(v => match(v.BindingContext));

        /// <summary>
        /// Children[3] is the Documents tab, and the wait for more than two entries is what tells
        /// the root listing has loaded.
        /// </summary>
        static async Task<Documents> OpenTab(AppSession session)
        {
            var tabs = await session.SignIn();
            tabs.CurrentPage = tabs.Children[3];
            var page = (Documents)session.Host.TopPage;
            await AppHost.WaitFor(() => Vm(page).Documents.Count > 2);
            return page;
        }

        /// <summary>
        /// The wait needs a new top page, a non-empty list and loading finished, so opening an
        /// empty folder never satisfies it.
        /// </summary>
        static async Task<Documents> Open(AppSession session, Page from, int id)
        {
            AppHost.Tap(Item(from, "DocumentCollection", d => ((Document)d).VM.ID == id));
            await AppHost.WaitFor(() => session.Host.TopPage != from && Vm(session.Host.TopPage).Documents.Count > 0 && !Vm(session.Host.TopPage).IsLoading);
            return (Documents)session.Host.TopPage;
        }

        /// <summary>
        /// Tap and long press both lead to the tools popup, and the popup's view model is returned
        /// so its document can be checked.
        /// </summary>
        static async Task<DocumentToolsVM> Tools(AppSession session, Page page, int id, bool longPress = false)
        {
            var item = Item(page, "DocumentCollection", d => ((Document)d).VM.ID == id);
            if (longPress) AppHost.LongPress(item); else AppHost.Tap(item);
            await AppHost.WaitFor(() => session.Host.TopPage is DocumentToolsPopup);
            return (DocumentToolsVM)session.Host.TopPage.BindingContext;
        }

        /// <summary>
        /// The answer is queued before the tap because the confirmation sheet takes it from
        /// Answers; the mode string is the sheet option to pick.
        /// </summary>
        static async Task Delete(AppSession session, string mode)
        {
            session.Host.Answers.Enqueue(mode);
            AppHost.Tap(session.Host.Find("Delete"));
            await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>
        /// Opens the creation form in the folder and picks a new 7,000,000-byte file (three chunks).
        /// </summary>
        static async Task<(Page Form, byte[] Bytes)> Form(AppSession session, string name)
        {
            // The form is shown for the folder on top, so callers open a folder first.
            AppHost.Tap(session.Host.Find("Create document"));
            // Two folder groups in the form is the sign that its folder data has loaded.
            await AppHost.WaitFor(() => session.Host.TopPage is DocumentFormView f && ((DocumentFormVM)f.BindingContext).DocumentForm.FolderByAreaGroup.Count == 2);
            string file = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name);
            var bytes = new byte[7000000];
            // Seeded with the name's length, so the content is the same on every run for a given
            // name and can be compared byte for byte.
            new Random(name.Length).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            // The picker stub hands back this file, and the "Choose files" answer selects that
            // option in the sheet that the glyph tap below opens.
            FilePicker.Pending.Enqueue(file);
            session.Host.Answers.Enqueue("Choose files");
            AppHost.Tap(Glyph(session.Host.TopPage, "\uf319"));
            return (session.Host.TopPage, bytes);
        }

        /// <summary>
        /// Runs the handler on each property change of the jobs queued from now on.
        /// </summary>
        static void OnJobs(Action<Treatment, string> handler) => Queue.Queue.CollectionChanged += (s, e) =>
        {
            // NewItems is null for removals and resets, which are skipped, and the handlers stay
            // attached for the rest of the session.
            foreach (Treatment t in e.NewItems ?? new List<Treatment>())
                t.Logic.PropertyChanged += (o, a) => handler(t, a.PropertyName);
        };

        static List<double> Progress()
        {
            var seen = new List<double>();
            // Values are rounded to two places, so a third of the way reads 0.33 and three thirds
            // reads 0.99 before the final 1.
            OnJobs((t, name) => { if (name == "CurrentProgress") seen.Add(Math.Round(t.Logic.CurrentProgress, 2)); });
            return seen;
        }

        [Fact]
        public void BrowseOpensFoldersAndBackAndTheBreadcrumbReturnToTheirLevel() => AppSession.Run(async session =>
        {
            var root = await OpenTab(session);
            // Entry names carry a count in parentheses, such as "Safety (4)", and later tests wait
            // on that count changing.
            Assert.Equal(new[] { "Actions", "Comments", "Safety (4)", "Reports (0)", "Line dashboards", "Safety library" }, Vm(root).Documents.Select(d => d.TranslatedName));

            // -1 is the ID of the Actions entry, which lists the single document 110.
            var actions = await Open(session, root, -1);
            Assert.Equal(new[] { 110 }, Ids(actions));
            // Creation is refused both at the root and inside Actions; it is allowed in the plain
            // folder 101 below.
            Assert.False(Vm(root).CanCreateDocumentHere || Vm(actions).CanCreateDocumentHere);
            await actions.Navigation.PopAsync();
            Assert.Same(root, session.Host.TopPage);
            var procedures = await Open(session, root, 101);
            Assert.Equal(new[] { 108, 105, 107, 106 }, Ids(procedures));
            Assert.True(Vm(procedures).CanCreateDocumentHere);
            var archive = await Open(session, procedures, 108);
            Assert.Equal(new[] { 109 }, Ids(archive));
            // The breadcrumb names each level from the area down to the open folder.
            Assert.Equal(new[] { "Lyon plant", "Procedures", "Archive" }, Vm(archive).DocumentNavigationList.Select(n => n.Name));

            // Tapping a breadcrumb entry pops back to that level's page, and tapping the area
            // entry leaves only the root on the stack.
            AppHost.Tap(Item(archive, "DocumentNavigationCollection", n => ((DocumentNavigation)n).Name == "Procedures"));
            await AppHost.WaitFor(() => session.Host.TopPage == procedures);
            archive = await Open(session, procedures, 108);
            AppHost.Tap(Item(archive, "DocumentNavigationCollection", n => ((DocumentNavigation)n).Name == "Lyon plant"));
            await AppHost.WaitFor(() => session.Host.TopPage == root);
            Assert.Single(root.Navigation.NavigationStack);

            // The pages left behind take no part in an area change: only the root reloads, and stays.
            var left = new[] { actions, procedures, archive }.Select(p => Vm(p).Documents).ToList();
            // Area 11 is a child of the current area, and changing to it reloads the root until
            // folder 112 appears.
            GlobalUserVM.Instance.ChangeCurrentArea(GlobalUserVM.Instance.CurrentArea.Children.Single(a => a.VM.ID == 11));
            await AppHost.WaitFor(() => Ids(root).Contains(112) && !Vm(root).IsLoading);
            // The pages already popped keep the same document lists, so only the root takes part
            // in the reload.
            Assert.Equal(left, new[] { actions, procedures, archive }.Select(p => Vm(p).Documents));
            Assert.Single(root.Navigation.NavigationStack);
        });

        [Fact]
        public void ToolsDownloadOpenTheLinkSubscribeAndDeleteInEachMode() => AppSession.Run(async session =>
        {
            var store = session.Server.Store;
            var root = await OpenTab(session);
            // 104 is a link entry, so its tools offer Open link, and the wait checks the browser
            // stub received its address.
            await Tools(session, root, 104);
            AppHost.Tap(session.Host.Find("Open link"));
            await AppHost.WaitFor(() => Browser.Opened.LastOrDefault() == "https://library.example/safety");
            await Delete(session, "Remove");
            // The host log records the sheet's question and the option picked.
            Assert.Contains("sheet: Do you really want to delete this item? | Remove -> Remove", session.Host.Log);
            Assert.Null(store.Doc(104));

            // A long press on folder 101 opens tools without a Delete option, while document 102
            // at the root does have one.
            await Tools(session, root, 101, longPress: true);
            Assert.Null(session.Host.Find("Delete"));
            await Constants.ClosePopup();
            await Tools(session, root, 102, longPress: true);
            // "Delete everywhere" removes the document from the store and from the root list.
            await Delete(session, "Delete everywhere");
            Assert.Null(store.Doc(102));
            Assert.DoesNotContain(102, Ids(root));

            var procedures = await Open(session, root, 101);
            var tools = await Tools(session, procedures, 105);
            AppHost.Tap(session.Host.Find("Subscribe"));
            // Subscribing is checked on both sides: the view model's flag and the store's
            // subscriber list for the signed-in user.
            await AppHost.WaitFor(() => tools.Document.VM.IsSubscribe && store.Doc(105).Subs.Contains("DEV001"));
            AppHost.Tap(session.Host.Find("Unsubscribe"));
            await AppHost.WaitFor(() => !tools.Document.VM.IsSubscribe && store.Doc(105).Subs.Count == 0);

            // Progress is hooked before the tap so the download job is seen from its first
            // progress change.
            var progress = Progress();
            AppHost.Tap(session.Host.Find("Download"));
            // The queue popup is the top page straight after the tap, before the job finishes.
            Assert.IsType<RenveTec.Views.TreatmentQueuePopup>(session.Host.TopPage);
            await AppHost.WaitFor(() => Queue.Queue.FirstOrDefault()?.Logic.Status == TreatmentStatus.Done);
            string path = Path.Combine(FileSystem.CacheDirectory, "Furnace start-up.pdf");
            Assert.Equal(store.Doc(105).Content, File.ReadAllBytes(path));
            // The recorded CurrentProgress values for this download are 0.5 then 1.
            Assert.Equal(new[] { 0.5, 1 }, progress);
            Assert.Equal(path, Launcher.Opened.Last());

            await Constants.ClosePopup();
            await Delete(session, "Remove");
            // In folder 101, "Remove" keeps document 105 in the store with its FolderID now 112,
            // while "Remove from all folders" on 106 deletes it.
            Assert.Equal(112, store.Doc(105).FolderID);
            await Tools(session, procedures, 106);
            await Delete(session, "Remove from all folders");
            Assert.Null(store.Doc(106));
            Assert.Equal(new[] { 108, 107 }, Ids(procedures));
            // The Safety count falls from 4 to 2 once 104 and 106 are gone.
            await AppHost.WaitFor(() => Vm(root).Documents.Any(d => d.TranslatedName == "Safety (2)"));
        });

        [Fact]
        public void CreateSavesAFileAFolderAndALinkIntoTheChosenFolders() => AppSession.Run(async session =>
        {
            var store = session.Server.Store;
            var root = await OpenTab(session);
            var procedures = await Open(session, root, 101);
            var (form, bytes) = await Form(session, "Line plan.pdf");
            var vm = (DocumentFormVM)form.BindingContext;
            // Each of these two glyph taps adds one more media entry, giving three with the picked
            // file.
            AppHost.Tap(Glyph(form, "\uf65e"));
            AppHost.Tap(Glyph(form, "\uf0c1"));
            await AppHost.WaitFor(() => vm.DocumentForm.MediaInfoList.Count == 3);
            // The last child of the media list is the link entry, which is edited, filled and
            // confirmed in three taps.
            var link = form.FindByName<StackLayout>("MediaInfoCollection").Children.Last();
            AppHost.Tap(Glyph(link, "\uF044"));
            AppHost.Descendants(link).OfType<Entry>().Single(e => e.Placeholder == "Link").Text = "https://plans.example/line";
            AppHost.Tap(Glyph(link, "\uF00C"));
            // "Save in" shows the folder list, and tapping the item labelled "Line A documents"
            // picks folder 112 as an extra place.
            AppHost.Tap(session.Host.Find("Save in"));
            var folders = AppHost.Descendants(form).OfType<CollectionView>().Single();
            AppHost.Tap(AppHost.Realize(folders).Single(v => AppHost.Descendants(v).OfType<Label>().Any(l => l.Text == "Line A documents")));
            // Hooked before the create tap, so all three jobs report into the same list.
            var progress = Progress();
            await AppHost.WaitFor(() => vm.DocumentForm.CanCreate);
            AppHost.Tap(Glyph(form, "\uf00c"));

            // One job per media entry: the link, the folder and the file each end Done.
            await AppHost.WaitFor(() => Queue.Queue.Count(t => t.Logic.Status == TreatmentStatus.Done) == 3);
            // IDs above 113 are the ones created here, listed in store order: link, folder, file.
            var created = store.Documents.Where(d => d.ID > 113).ToList();
            Assert.Equal(new[] { "Link", "Folder", "Line plan.pdf" }, created.Select(d => d.Name));
            // Each created item lives in folder 101 and has exactly one pin, to folder 112.
            Assert.All(created, d => Assert.Equal((101, 112), (d.FolderID, d.Pins.Single())));
            Assert.Equal("https://plans.example/line", created[0].FilePath);
            Assert.Equal(bytes, created[2].Content);
            // The link and the folder each report 1; the file reports once per chunk, 0.33, 0.66
            // and 0.99, then 1.
            Assert.Equal(new[] { 1, 1, 0.33, 0.66, 0.99, 1 }, progress);
            Assert.Equal(created.Select(d => d.ID), Ids(procedures).Intersect(created.Select(d => d.ID)).OrderBy(i => i));
            // The Safety count rises from 4 to 7 with the three created items.
            await AppHost.WaitFor(() => Vm(root).Documents.Any(d => d.TranslatedName == "Safety (7)"));
        });

        [Fact]
        public void QueueRunsOneJobAtATimeRetriesWithoutASecondDocumentRemovesAndOpensTheDonePlace() => AppSession.Run(async session =>
        {
            var store = session.Server.Store;
            var root = await OpenTab(session);
            var procedures = await Open(session, root, 101);
            var (form, bytes) = await Form(session, "Scan.pdf");
            // The form is made ready but not submitted yet, so that both jobs can be started one
            // after the other below.
            await AppHost.WaitFor(() => ((DocumentFormVM)form.BindingContext).DocumentForm.CanCreate);
            await Tools(session, procedures, 105);
            // The Download control is found while the tools popup is on top, so it can be tapped
            // right after the form's create.
            var download = session.Host.Find("Download");
            // At most one job runs at any time; the server loses the upload after its first chunk, once.
            int running = 0;
            bool lose = true;
            OnJobs((t, name) =>
            {
                // The highest number of jobs OnGoing at the same time, checked on every property
                // change of any job.
                running = Math.Max(running, Queue.Queue.Count(q => q.Logic.Status == TreatmentStatus.OnGoing));
                // Clearing the stored upload once, on the first progress change of the upload job,
                // makes it fail after its first chunk.
                if (name == "CurrentProgress" && t is DocumentUploadTreatment && lose)
                    (lose, store.Documents.Single(d => d.Upload != null).Upload) = (false, null);
            });
            AppHost.Tap(Glyph(form, "\uf00c"));
            AppHost.Tap(download);
            // The badge counts both queued jobs before it falls back to 0 once both have ended.
            await AppHost.WaitFor(() => GlobalUserVM.Instance.TreatmentNumberLabel == "2");
            await AppHost.WaitFor(() => Queue.Queue.All(t => t.Logic.Status >= TreatmentStatus.Done) && GlobalUserVM.Instance.TreatmentNumberLabel == "0");
            Assert.Equal(1, running);
            // The download job is listed first and ends Done; the upload second and ends Failed,
            // so new jobs go to the front of the queue.
            Assert.Equal(new[] { TreatmentStatus.Done, TreatmentStatus.Failed }, Queue.Queue.Select(t => t.Logic.Status));

            var items = AppHost.Realize(GlobalUserVM.Instance.TreatmentQueuePopup.FindByName<CollectionView>("QueueCollection"));
            // Retry on the upload row runs it again from the start, and the store then holds the
            // whole file.
            AppHost.Tap(Glyph(items[1], "Retry"));
            await AppHost.WaitFor(() => Queue.Queue[1].Logic.Status == TreatmentStatus.Done);
            Assert.Equal(bytes, store.Documents.Single(d => d.Name == "Scan.pdf").Content);
            // Remove on the download row takes it out of the queue, leaving only the upload.
            AppHost.Tap(Glyph(items[0], "Remove"));
            Assert.IsType<DocumentUploadTreatment>(Queue.Queue.Single());

            // Tapping a done upload opens tools for the created document and goes back to the
            // folder it was saved in, 101, above the root.
            AppHost.Tap(Glyph(items[1], "Upload Scan.pdf"));
            await AppHost.WaitFor(() => session.Host.TopPage is DocumentToolsPopup p && ((DocumentToolsVM)p.BindingContext).Document.VM.Name == "Scan.pdf");
            Assert.Equal(new int?[] { null, 101 }, root.Navigation.NavigationStack.Select(p => Vm(p).Folder?.VM.ID));
        });

        [Fact]
        public void PinnedDocumentRemovedFromItsPinFolderStaysHomeAndThatFolderIsRecounted() => AppSession.Run(async session =>
        {
            var tabs = await session.SignIn();
            tabs.CurrentPage = tabs.Children[3];
            // The area is changed straight through AreaService, without the area popup, before the
            // root lists folder 112.
            GlobalUserVM.Instance.ChangeCurrentArea(await new RenveTec.Logic.Services.AreaService().GetArea(11));
            var root = (Documents)session.Host.TopPage;
            await AppHost.WaitFor(() => Ids(root).Contains(112));
            var lineA = await Open(session, root, 112);
            await Tools(session, lineA, 105);
            // Removing the document from its pin folder 112 keeps it in its own folder 101 with no
            // pins, and the folder's count in the root falls to 0.
            await Delete(session, "Remove");
            await AppHost.WaitFor(() => Vm(root).Documents.Any(d => d.TranslatedName == "Line A documents (0)"));
            Assert.Empty(Ids(lineA));
            Assert.Equal((101, 0), (session.Server.Store.Doc(105).FolderID, session.Server.Store.Doc(105).Pins.Count));
        });

        [Fact]
        public void DownloadFailingMidwayShowsTheErrorAndItsRetryGivesTheWholeFileOnce() => AppSession.Run(async session =>
        {
            var doc = session.Server.Store.Doc(105);
            byte[] content = doc.Content;
            var procedures = await Open(session, await OpenTab(session), 101);
            await Tools(session, procedures, 105);
            bool lose = true;
            // The server's content is cleared once, on the job's first progress change, so the
            // download fails partway.
            OnJobs((t, name) => { if (name == "CurrentProgress" && lose) (lose, doc.Content) = (false, null); });
            session.Host.Answers.Enqueue(false);
            AppHost.Tap(session.Host.Find("Download"));
            await AppHost.WaitFor(() => Queue.Queue.FirstOrDefault()?.Logic.Status == TreatmentStatus.Failed);
            // The failed job's label tells why it failed.
            Assert.Equal("Can't retrieve document", Queue.Queue[0].Logic.ProgressLabel);

            // With the content back, the retry writes the whole file, which is what the launcher
            // opened.
            doc.Content = content;
            Queue.RetryCommand.Execute(Queue.Queue[0]);
            await AppHost.WaitFor(() => Queue.Queue[0].Logic.Status == TreatmentStatus.Done);
            Assert.Equal(content, File.ReadAllBytes(Launcher.Opened.Last()));

            // An empty document downloads as an empty file.
            doc.Content = Array.Empty<byte>();
            // New jobs go to the front, so Queue[0] is this second download once the count is 2.
            await Tools(session, procedures, 105);
            AppHost.Tap(session.Host.Find("Download"));
            await AppHost.WaitFor(() => Queue.Queue.Count == 2 && Queue.Queue[0].Logic.Status != TreatmentStatus.Ready && Queue.Queue[0].Logic.Status != TreatmentStatus.OnGoing);
            Assert.Equal(TreatmentStatus.Done, Queue.Queue[0].Logic.Status);
            Assert.Empty(File.ReadAllBytes(Launcher.Opened.Last()));
        });
    }
}
