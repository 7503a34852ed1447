/*
 * Lists teacher accounts so several can be picked for an account extension, prices the selection
 * and hands it to the payment page. LoadData runs on a worker thread: it first fetches the goods
 * code kept in _goodsCode, then the accounts that go into AccountList. ConfirmCommand sends each
 * selected account with that code to the price calculation and pushes AbacusZFPageViewModel with
 * the priced items. IsLoading stays true from confirmation until the payment page returns a
 * PayResult through ReverseInit, which reloads the list after a successful payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;

using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    public class AbacusResubscribeTeacherListPageViewModel : FreshBasePageModel
    {
        List<TeacherAccountInfo> _accountList;
        bool _isLoading = false;
        /// <summary>
        /// Filled by LoadData and sent with every selected account; it stays empty if the first
        /// request failed.
        /// </summary>
        private string _goodsCode = string.Empty;

        public List<TeacherAccountInfo> AccountList
        {
            get => _accountList;
            set
            {
                // Lists are compared by reference here, so each newly loaded list raises the
                // change, while assigning null over null does not.
                if (object.Equals(AccountList, value))
                    return;
                _accountList = value;
                RaisePropertyChanged("AccountList");
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public AbacusResubscribeTeacherListPageViewModel()
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            LoadData();
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is PayResult)
            {
                // Only a successful payment reloads the accounts; a failed one keeps the current
                // list and selection.
                if (((PayResult)returnedData).Result)
                {
                    LoadData();
                }

                // Clears the lock that ConfirmCommand left set when it pushed the payment page,
                // whatever the payment outcome.
                IsLoading = false;
            }
        }

        public async void LoadData()
        {
            // If either request fails the result is a null AccountList, which ConfirmCommand
            // treats as nothing selected.
            AccountList = await Task.Run(() =>
            {
                // Blocking on Result happens inside Task.Run, so the two requests run one after
                // the other off the UI thread, and the second starts only if the first succeeded.
                var ret = RestService.SendRequest(null, "purchase", "account_goods").Result;

                if (ret.Code != RequestResultCode.Success)
                {
                    return null;
                }

                _goodsCode = ret.Data.ToString();

                ret = RestService.SendRequest(null, "teacher", "account_term").Result;

                if (ret.Code == RequestResultCode.Success && !string.IsNullOrEmpty(ret.Data.ToString()))
                {
                    return JsonConvert.DeserializeObject<List<TeacherAccountInfo>>(ret.Data.ToString());
                }

                return null;
            });
        }

        public ICommand ItemTappedCommand =>
            new Command((obj) =>
            {
                // Taps on anything that is not a SelectableObject are ignored; a tap on one flips
                // its selection.
                if (!(obj is SelectableObject objToFilter))
                    return;

                objToFilter.IsSelected = !objToFilter.IsSelected;
            });

        public ICommand ClosedCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();

            tcs.SetResult(true);
        });

        public ICommand ConfirmCommand => new FreshAwaitCommand(async (obj, tcs) =>
        {
            if (IsLoading)
            {
                tcs.SetResult(true);
                return;
            }

            // An empty join means nothing is selected (or the list failed to load), so the
            // command stops before IsLoading is set.
            var selectString = string.Join(",", AccountList?.Where(x => x.IsSelected)
                                                  .Select(x => x.Id) ?? new string[0]);

            if (string.IsNullOrEmpty(selectString))
            {
                await CoreMethods.DisplayAlert("提示", "没有选择任何教师账号", "确定");

                tcs.SetResult(true);
                return;
            }

            IsLoading = true;

            // A single list holding the one goods code is shared by every entry built below.
            var codes = new List<string>()
            {
                _goodsCode
            };

            // Each selected account becomes one entry with its Id as student_id; the query is
            // evaluated only when EncodeToBase64 consumes it.
            var data = AccountList.Where(x => x.IsSelected)
                                  .Select(x => new BatchSubscribeData
                                  {
                                      student_id = x.Id,
                                      codes = codes
                                  });

            var ret = await RestService.SendRequest(new Dictionary<string, string>
                                                    {
                                                        { "data", CommonConstant.EncodeToBase64(data) }
                                                    },
                                                    "purchase",
                                                    "calc_price");

            if (ret.Code != RequestResultCode.Success)
            {
                await CoreMethods.DisplayAlert("错误", ret.Data.ToString(), "确定");

                IsLoading = false;
                tcs.SetResult(true);
                return;
            }

            List<GoodsItemForDisplay> subscribeData = null;

            try
            {
                subscribeData = JsonConvert.DeserializeObject<List<GoodsItemForDisplay>>(ret.Data.ToString());

                foreach (var itemData in subscribeData)
                {
                    var currencyString = "元";

                    itemData.DisplayPrice = CommonConstant.GetDisplayPrice(itemData.Price) + currencyString;
                    // The total is price times student count divided by 100; for example, Price
                    // 2500 for 3 students gives 75.
                    itemData.TotalPrice = (itemData.Price * itemData.Students.Count) / (double)100;
                }
            }
            catch
            {
                // Any parse or shaping error ends the command quietly, clearing IsLoading and
                // showing no alert.
                IsLoading = false;
                tcs.SetResult(true);
                return;
            }

            // The array carries a title and the priced items; the page is pushed modally, and
            // IsLoading stays on until ReverseInit clears it.
            await CoreMethods.PushPageModel<AbacusZFPageViewModel>(new object[]
            {
                "账号延期",
                subscribeData
            }, true);

            tcs.SetResult(true);
        });
    }
}
