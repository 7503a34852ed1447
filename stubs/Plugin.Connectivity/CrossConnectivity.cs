// Replaces Xam.Plugin.Connectivity's CrossConnectivity with a device stand-in that is always
// connected: the app's server is reached over whatever network this machine has, loopback included.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new AlwaysConnected();

        private sealed class AlwaysConnected : IConnectivity
        {
            public bool IsConnected => true;
        }
    }
}
