// The program's start here, in place of Android's MainActivity.
namespace RaldeVik.Stubs.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostPlatform.Init();
        }
    }
}
