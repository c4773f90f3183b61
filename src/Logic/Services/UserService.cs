/*
 * Two thin wrappers over a new UserAPICaller per call. The version lookup sends
 * Device.RuntimePlatform as its platform argument.
 */
namespace RenveTec.Logic.Services
{
    internal class UserService
    {
        public async Task<UserInfo> GetUserInfo()
        {
            UserAPICaller api = new UserAPICaller();
            return await api.GetUserInfo();
        }

        public async Task<MobileLatestVersion> GetLastVersion()
        {
            UserAPICaller api = new UserAPICaller();
            string platform = Device.RuntimePlatform;
            return await api.GetLastVersion(platform);
        }
    }
}
