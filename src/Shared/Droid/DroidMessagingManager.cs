// The IM service's Android setup. No IM SDK can be had, so it registers the IM stand-in
// (RaldeVik.Stubs.Messaging.StandInMessagingManager, project stubs/Messaging) that the host uses too.
using RaldeVik.Shared.Interface;
using Xamarin.Forms;

namespace RaldeVik.Shared.Droid
{
    public static class DroidMessagingManager
    {
        public static void Setup()
        {
            DependencyService.Register<IMessagingManager, RaldeVik.Stubs.Messaging.StandInMessagingManager>();
        }
    }
}
