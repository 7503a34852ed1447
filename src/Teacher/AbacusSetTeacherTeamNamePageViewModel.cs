/*
 * Sets the name of the teaching team in a popup. Init shows the current name, taken from the text
 * of the navigation data. ConfirmCommand checks it with CheckName and sends it to the team
 * management service. On success the popup closes and returns the new name; on a rejection it
 * shows the server's message and stays open. Closing without confirming returns no data.
 */
using System.Windows.Input;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Service;

using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AbacusSetTeacherTeamNamePageViewModel : FreshBasePageModel
    {
        public override void Init(object initData)
        {
            base.Init(initData);

            // Any object is accepted, because its ToString text becomes the shown name.
            SchoolName = initData.ToString();
        }

        private string _schoolName = string.Empty;

        public string SchoolName
        {
            get
            {
                return _schoolName;
            }
            set
            {
                if (string.Equals(_schoolName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _schoolName = value;
                RaisePropertyChanged("SchoolName");
            }
        }
        public ICommand ClosedCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            // Called with no data, so the opening page can tell a cancel apart from a saved name.
            await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
            tcs.SetResult(true);
        });

        public ICommand ConfirmCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            if (string.IsNullOrEmpty(SchoolName) || !CommonConstant.CheckName(SchoolName))
            {
                await CoreMethods.DisplayAlert("", "教务组名不正确(须由2-15个汉字、字母、数字组成)", "确定");
            }
            else
            {
                var result = await RestService.SendRequest(new System.Collections.Generic.Dictionary<string, string>
                {
                    {
                        "op",
                        "1"
                    },
                    {
                        "name",
                        SchoolName
                    }
                }, "teacher", "man_team");

                if (result.Code == RequestResultCode.Success)
                {
                    // This is the only place the saved name is handed back to the opening page.
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(SchoolName);
                }
                else
                {
                    await CoreMethods.DisplayAlert("", result.Data.ToString(), "确定");
                }
            }

            tcs.SetResult(true);
        });
    }
}
