// Stand-in for the app's REST API and sign-in service: the program and the in-process host.
using ApiServer;

var app = ApiServerHost.Build(args);
app.Start();
Console.WriteLine("ApiServer listening on " + string.Join(", ", app.Urls));
app.WaitForShutdown();

namespace ApiServer
{
    public static class ApiServerHost
    {
        public static WebApplication Build(string[] args, string url = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (url != null)
                builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => Json.Apply(o.SerializerOptions));
            builder.Services.AddSingleton(Store.Load());
            var app = builder.Build();
            Api.Map(app, app.Services.GetRequiredService<Store>());
            return app;
        }

        // Port 0 binds any free port (BaseAddress tells which); no config file watchers, as tests start many servers.
        public static async Task<RunningServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--hostBuilder:reloadConfigOnChange=false" }, url);
            await app.StartAsync();
            return new RunningServer(app);
        }
    }

    public sealed class RunningServer
    {
        public WebApplication App { get; }
        public Store Store { get; }
        public Uri BaseAddress { get; }

        public RunningServer(WebApplication app)
        {
            App = app;
            Store = app.Services.GetRequiredService<Store>();
            BaseAddress = new Uri(app.Urls.First());
        }

        public Task StopAsync() => App.StopAsync();

        public async Task DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
