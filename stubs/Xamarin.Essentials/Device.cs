// Stands in for the Xamarin.Essentials package (app and device info): there is no device here.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => Environment.GetEnvironmentVariable("RENVETEC_APP_VERSION") ?? "1.0.0";
    }

    public static class DeviceInfo
    {
        public static string Model => "Headless";

        public static string VersionString => "1.0";
    }

    public static class MainThread
    {
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Device.InvokeOnMainThreadAsync(funcTask);
    }
}
