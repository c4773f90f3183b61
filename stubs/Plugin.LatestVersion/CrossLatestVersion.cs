// Stands in for the app-store plugin: there is no store here, so opening it is only counted.
using System.Threading.Tasks;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    public class CrossLatestVersion : Abstractions.ILatestVersion
    {
        public static Abstractions.ILatestVersion Current { get; } = new CrossLatestVersion();

        public static int StoreOpenings { get; private set; }

        public Task OpenAppInStore()
        {
            StoreOpenings++;
            return Task.CompletedTask;
        }
    }
}
