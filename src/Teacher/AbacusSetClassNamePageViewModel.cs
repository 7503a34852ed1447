/*
 * Edits a class's name in a popup. Init takes the class id and the current name from a ClassInfo.
 * ConfirmCommand checks the name, sends it with the id to the class edit service and, on success,
 * asks the App to refresh its class list. Closing returns the current ClassName to the opening
 * page whether or not it was saved.
 */
using System.Windows.Input;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;

using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AbacusSetClassNamePageViewModel : FreshBasePageModel
    {
        private int _classId;
        string _className;

        public string ClassName
        {
            get
            {
                return _className;
            }
            set
            {
                if (string.Equals(_className, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _className = value;
                RaisePropertyChanged("ClassName");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            var data = initData as ClassInfo;

            // Without a ClassInfo the name stays null and the id stays 0.
            if (data == null)
            {
                return;
            }

            ClassName = data.ClassName ?? string.Empty;
            _classId = data.Id;
        }

        public async void CloseWin()
        {
            // Passes the name as it stands now, saved or not.
            await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(ClassName);
        }

        public ICommand ClosedCommand => new FreshAwaitCommand((obj, tcs) =>
        {
            CloseWin();
            tcs.SetResult(true);
        });

        public Command ConfirmCommand => new Command(async () =>
        {
            // Names made only of whitespace are refused here, before CheckName sees them.
            if (string.IsNullOrEmpty(ClassName) || ClassName.Trim() == "" || !CommonConstant.CheckName(ClassName))
            {
                await CoreMethods.DisplayAlert("提示", "班级名不正确(须由2-15个汉字、字母、数字组成)", "确定");
                return;
            }

            var result = await RestService.SendRequest(new System.Collections.Generic.Dictionary<string, string>
            {
                { "ope", "1" },
                { "name", ClassName },
                { "id", _classId.ToString() }
            }, "class", "edit");

            if (result.Code == RequestResultCode.Success)
            {
                // The popup stays open after success; only the close command dismisses it.
                await CoreMethods.DisplayAlert("提示", "修改班级名成功" + result.Data.ToString(), "确定");
                (Application.Current as App).UpdateClassList(0);
            }
            else
            {
                await CoreMethods.DisplayAlert("错误", "修改班级名错误:" + result.Data.ToString(), "确定");
            }
        });
    }
}
