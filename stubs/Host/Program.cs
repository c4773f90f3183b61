// Stands in for the phone host: starts the stand-in API server unless RENVETEC_API_BASE is set, runs the app
// headless and prints each page, dialog and opened file. Commands on standard input stand for the phone's touch screen,
// keyboard, pickers and microphone: tap, longpress, tab, answer, type, set, pull, back, pick, say, texts, quit (README).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;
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
        if (!commands.TryTake(out string typed))
        {
            if (commands.IsCompleted) return;
            await Task.Delay(50);
            continue;
        }
        // The title bar's and forms' icons are font glyphs: "\uF0F3" in a command stands for the glyph, as texts prints it.
        string command = Regex.Replace(typed, @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        string verb = command.Split(' ')[0], argument = command.Substring(verb.Length).Trim();
        string target = argument.Split('=')[0].Trim(), value = argument.Contains('=') ? argument.Substring(argument.IndexOf('=') + 1).Trim() : null;
        View view = (verb == "tap" || verb == "longpress") && argument != "" ? host.Find(argument) : null;
        var views = verb is "type" or "set" or "pull" or "texts" ? host.Views().ToList() : new List<View>();
        var inputs = views.OfType<InputView>().ToList();
        // A date picker that hides itself is shown only as the phone's date dialog, which a tap on a label opens.
        var dateDialogs = verb is "set" or "texts" ? AppHost.Descendants(host.TopPage).OfType<DatePicker>().Where(d => !d.IsVisible) : [];
        var controls = views.Where(v => v is Switch || v is Slider || v is DatePicker || v is CheckBox).Concat(dateDialogs).ToList();
        int number = target.StartsWith('#') && int.TryParse(target.Substring(1), out int n) ? n : 0;
        var input = number > 0 ? inputs.ElementAtOrDefault(number - 1) : inputs.FirstOrDefault(i => target != "" && (i.StyleId == target || i.Placeholder == target));
        try
        {
            switch (verb)
            {
                case "quit": return;
                case "tap" when view != null: AppHost.Tap(view); break;
                case "longpress" when view != null: AppHost.LongPress(view); break;
                case "tab" when host.App.MainPage is TabbedPage tabs:
                    tabs.CurrentPage = tabs.Children.FirstOrDefault(t => t.Title == argument) ?? tabs.CurrentPage;
                    break;
                case "answer": host.Answers.Enqueue(argument == "yes" ? true : argument == "no" ? false : argument); break;
                // The whole value lands in one assignment, so Text changes once rather than once
                // per key as typing on a keyboard would.
                case "type" when value != null && input != null: input.Text = value; break;
                case "set" when value != null && controls.ElementAtOrDefault(number - 1) is View control:
                    if (control is Switch switchView) switchView.IsToggled = bool.Parse(value);
                    if (control is CheckBox checkBox) checkBox.IsChecked = bool.Parse(value);
                    if (control is Slider sliderView) sliderView.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    if (control is DatePicker datePicker) datePicker.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "back": host.Back(); break;
                case "pull" when views.OfType<RefreshView>().FirstOrDefault() is RefreshView refresh: refresh.IsRefreshing = true; break;
                // A picked file is only queued; the app gets it at its next picker call, with no
                // picker screen shown.
                case "pick" when File.Exists(argument): Xamarin.Essentials.MediaPicker.Pending.Enqueue(Path.GetFullPath(argument)); break;
                case "say": HeadlessSpeechToText.Pending.Enqueue(argument); break;
                case "texts":
                    foreach (View shown in views)
                    {
                        string text = shown switch
                        {
                            Label label => label.Text ?? label.FormattedText?.ToString(),
                            Button button => $"[{button.Text}]",
                            InputView field => $"[type #{inputs.IndexOf(field) + 1} {field.Placeholder}] {field.Text}",
                            Switch toggle => $"[set #{controls.IndexOf(shown) + 1} switch] {toggle.IsToggled}",
                            CheckBox box => $"[set #{controls.IndexOf(shown) + 1} box] {box.IsChecked}",
                            Slider slider => $"[set #{controls.IndexOf(shown) + 1} slider] {slider.Value}",
                            DatePicker date => $"[set #{controls.IndexOf(shown) + 1} date] {date.Date:yyyy-MM-dd}",
                            _ => null,
                        };
                        if (!string.IsNullOrWhiteSpace(text))
                            Console.WriteLine("  " + Regex.Replace(text, @"[\uE000-\uF8FF]", m => $"\\u{(int)m.Value[0]:X4}"));
                    }
                    foreach (DatePicker dialog in dateDialogs) Console.WriteLine($"  [set #{controls.IndexOf(dialog) + 1} date dialog] {dialog.Date:yyyy-MM-dd}");
                    break;
                default: Console.WriteLine($"? {typed}"); break;
            }
        }
        catch (FormatException)
        {
            Console.WriteLine($"? {typed}");
        }
    }
}, int.MaxValue);
