/*
 * Wraps HubCache.Connect in one static method that callers can await.
 */
using System.Threading.Tasks;

namespace Businnes.Service
{
    internal class DBService
    {
        public static async Task SetHubProxy()
            => await Businnes.HubService.HubCache.Connect();
    }
}
