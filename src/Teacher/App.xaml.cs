/*
 * Starts the teacher app: it registers a math font, then either logs in with saved credentials or
 * shows the login page. After an auto-login succeeds, the app shows a loading page and hands
 * itself to the messaging manager as the request callback. Success builds the two-tab abacus page,
 * and failure or an exception goes back to the login page.
 */
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Teacher.Control;
using System.IO;
using Typography.OpenFont;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Every page's XAML is compiled, not only those whose class carries the attribute.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace RaldeVik.Teacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : RaldeVikApp, IRequestCallback
    {
        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            // The font is parsed and added to the CSharpMath global typefaces before any page is
            // built.
            Typeface pingfang = new OpenFontReader().Read(new MemoryStream(CSharpMath.Rendering.Resources.PingFangHei, false));
            pingfang.UpdateAllCffGlyphBounds();
            CSharpMath.Rendering.Fonts.GlobalTypefaces.Add(pingfang);

            LoadPage();
        }

        public void LoadPage()
        {
            #region 更改版本
            // Any stored version below 15 is raised to 15 and the agreement flag is cleared, so
            // later launches skip this.
            if (Settings.AppVersion < 15)
            {
                Settings.AppVersion = 15;
                Settings.ShownUserAgreement = false;
            }
            #endregion
            // Auto-login needs the setting turned on and both a saved username and a saved
            // password. Anything else, or any result code other than Success, falls through to the
            // login page.
            if (Settings.AutoLogin && !string.IsNullOrEmpty(Settings.LastUsername) && !string.IsNullOrEmpty(Settings.LastPassword))
            {
                RequestResult result = LoginInfo.DoLogin(Settings.LastUsername, Settings.LastPassword, true);
                if (result.Code == RequestResultCode.Success)
                {
                    LoginInfo = JsonConvert.DeserializeObject<LoginInfo>(result.Data.ToString());
                    MainPage = new LoadingPage();
                    GlobalData.Init();
                    // The app passes itself as IRequestCallback, so its OnSuccess, OnFailed and
                    // OnException decide which page replaces the loading page.
                    DependencyService.Get<IMessagingManager>().Login(this);
                    return;
                }
            }
            LoadLoginPage();
        }

        public override void LoadLoginPage()
        {
            MainPage = new PopupableNavigationContainer(PopupablePageModelResolver.ResolvePageModel<LoginViewModel>());
        }

        public override void LoadAbacusPage()
        {
            AbacusMainTabbedPage abacusMainTabbedPage = new AbacusMainTabbedPage();
            PopupableTabbedNavigationContainer tabbedNavigationContainer = new PopupableTabbedNavigationContainer("", PopupableNavigationContainer.DefaultNavigationServiceName, abacusMainTabbedPage);
            tabbedNavigationContainer.AddTab<AbacusToClassPageViewModel>("班级");
            tabbedNavigationContainer.AddTab<AbacusCodeProcessPageViewModel>("扫码", defaultTabIndex: 0);
            MainPage = tabbedNavigationContainer;
            // Opens on the class tab (the scan tab went in before it).
            abacusMainTabbedPage.CurrentPage = abacusMainTabbedPage.Children[1];
        }

        /// <summary>
        /// This only acts while the tabbed abacus page is the main page. Index 1 is the class tab
        /// that LoadAbacusPage selects.
        /// </summary>
        public void UpdateClassList(int selId = 0)
        {
            if (MainPage is PopupableTabbedNavigationContainer navigationContainer)
            {
                AbacusToClassPage page = navigationContainer.FirstTabbedPage.Children[1] as AbacusToClassPage;
                page.UpdateClass(selId);
            }
        }

        public void OnSuccess(object obj)
        {
            LoadAbacusPage();
        }

        public void OnFailed(int code)
        {
            LoadLoginPage();
        }

        public void OnException(string ex)
        {
            LoadLoginPage();
        }

        /// <summary>
        /// These lifecycle hooks are empty; the startup work runs in the constructor.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
