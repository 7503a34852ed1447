// The program's start here, in place of Android's MainActivity: it sets what MainActivity sets on
// RaldeVikApp, registers the platform's services, points the app at the server named by the setting
// RALDEVIK_SERVER, creates App, sends it the start and prints the page shown; then it reads touch
// commands (see HostTouch) from standard input.
using System;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Interfaces;
using RaldeVik.Shared.Service;
using RaldeVik.Stubs.Messaging;
using RaldeVik.Teacher;
using Xamarin.Forms;

namespace RaldeVik.Stubs.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start();
            Console.WriteLine(HostTouch.Run("show"));
            Console.WriteLine(HostTouch.Help);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.Write(HostTouch.Run(line));
                if (!line.StartsWith("show") && !line.StartsWith("answer"))
                {
                    System.Threading.Thread.Sleep(500);
                    Console.WriteLine(HostTouch.Run("show"));
                }
            }
        }

        /// <summary>Starts the app as MainActivity does and returns it once it shows its first page.</summary>
        public static App Start()
        {
            string server = Environment.GetEnvironmentVariable("RALDEVIK_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                CommonConstant.URL_SERVER_DOMAIN = server.EndsWith("/") ? server : server + "/";
            }
            HostPlatform.Init();
            RaldeVikApp.ScreenWidth = 360;
            RaldeVikApp.ScreenHeight = 640;
            RaldeVikApp.SafeTopMargin = 30;
            DependencyService.Register<IMessagingManager, StandInMessagingManager>();
            DependencyService.Register<INativeFunctions, HostNativeFunctions>();
            DependencyService.Register<IFileHelper, HostFileHelper>();
            DependencyService.Register<IZhiFuManager, HostPayment>();
            HostCamera.Start();
            return HostPlatform.InvokeAsync(() =>
            {
                var app = new App();
                HostScreen.Attach(app);
                app.SendStart();
                return app;
            }).Result;
        }
    }
}
