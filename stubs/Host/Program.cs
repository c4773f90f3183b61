// Stands in for the phone host: starts the stand-in API server unless RENVETEC_API_BASE is set, runs the app
// headless and prints each page and dialog. Commands on standard input: tap <text or name>, longpress <text or name>,
// tab <title>, answer <yes|no|sheet button> (for the next dialog), texts (the texts of the page on top), quit.
using System.Collections.Concurrent;
using RenveTec.Host;
using Xamarin.Forms;

string apiBase = Environment.GetEnvironmentVariable("RENVETEC_API_BASE");
if (string.IsNullOrEmpty(apiBase))
{
    var server = await ApiServer.ApiServerHost.StartAsync();
    apiBase = server.BaseAddress.ToString();
    Console.WriteLine($"stand-in API server: {apiBase}");
}

var commands = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Add(line);
    commands.CompleteAdding();
}) { IsBackground = true }.Start();

new MainLoop().Run(async () =>
{
    AppHost host = AppHost.Start(apiBase, Console.WriteLine);
    while (true)
    {
        if (!commands.TryTake(out string command))
        {
            if (commands.IsCompleted) return;
            await Task.Delay(50);
            continue;
        }
        string verb = command.Split(' ')[0], argument = command.Substring(verb.Length).Trim();
        View view = (verb == "tap" || verb == "longpress") && argument != "" ? host.Find(argument) : null;
        switch (verb)
        {
            case "quit": return;
            case "tap" when view != null: AppHost.Tap(view); break;
            case "longpress" when view != null: AppHost.LongPress(view); break;
            case "tab" when host.App.MainPage is TabbedPage tabs:
                tabs.CurrentPage = tabs.Children.FirstOrDefault(t => t.Title == argument) ?? tabs.CurrentPage;
                break;
            case "answer": host.Answers.Enqueue(argument == "yes" ? true : argument == "no" ? false : argument); break;
            case "texts":
                var items = AppHost.Descendants(host.TopPage).OfType<ItemsView>().SelectMany(AppHost.Realize).SelectMany(AppHost.Descendants);
                foreach (Label label in AppHost.Descendants(host.TopPage).Concat(items).OfType<Label>().Where(l => !string.IsNullOrWhiteSpace(l.Text)))
                    Console.WriteLine("  " + label.Text);
                break;
            default: Console.WriteLine($"? {command}"); break;
        }
    }
}, int.MaxValue);
