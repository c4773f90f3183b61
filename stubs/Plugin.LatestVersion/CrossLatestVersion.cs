// Stands in for the app-store plugin: there is no store here, so opening it is only counted and announced.
using System;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public class CrossLatestVersion
    {
        public static CrossLatestVersion Current { get; } = new CrossLatestVersion();

        public static int StoreOpenings { get; private set; }

        public static event Action StoreOpened;

        public Task OpenAppInStore()
        {
            StoreOpenings++;
            StoreOpened?.Invoke();
            return Task.CompletedTask;
        }
    }
}
