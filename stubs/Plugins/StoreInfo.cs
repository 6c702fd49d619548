// Stand-in for the Plugin.StoreInfo package (no registry here serves it): the app store, which this
// machine cannot reach, so no store version is ever found.
using System.Threading.Tasks;

namespace Plugin.StoreInfo
{
    public class AppInfo
    {
        public string StoreVersion { get; set; }
    }

    public interface IStoreInfo
    {
        string InstalledVersionNumber { get; }
        Task<AppInfo> GetAppInfo();
    }

    public static class CrossStoreInfo
    {
        public static IStoreInfo Current { get; } = new NoStore();

        class NoStore : IStoreInfo
        {
            public string InstalledVersionNumber => "1.0";
            public Task<AppInfo> GetAppInfo() => Task.FromResult<AppInfo>(null);
        }
    }
}
