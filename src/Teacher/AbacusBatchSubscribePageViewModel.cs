/*
 * Lets a teacher choose, for each student in a class, which paid goods to order, then asks the
 * server for a price and opens a payment page with the result. LoadData fetches the course's goods
 * on a background thread and drops suite items. It builds one row per student, each with its own
 * copy of every goods entry, and then marks the goods each student already holds. GoodsList holds
 * one column-level toggle per goods item. Two PropertyChanged handlers keep the toggles and the
 * student cells in step, and the shared _internalUpdate flag stops one handler's writes from
 * re-entering the other. SubscribeCommand sends the selected, not-yet-held codes for pricing, and
 * a successful PayResult returned from the payment page closes this page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using Newtonsoft.Json;
using FreshMvvm;
using Xamarin.Forms;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    public class AbacusBatchSubscribePageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Also serves as a busy guard: SubscribeCommand returns at once while it is true, so a
        /// second tap during a request does nothing.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        List<BatchSubscribeItem> _studentList;
        public List<BatchSubscribeItem> StudentList
        {
            get
            {
                return _studentList;
            }
            set
            {
                if (object.Equals(StudentList, value))
                {
                    return;
                }
                _studentList = value;
                RaisePropertyChanged("StudentList");
            }
        }

        /// <summary>
        /// One toggle per goods item. LoadData attaches SelectAllGoodsSelectedChanged only to
        /// toggles whose goods at least one student still lacks.
        /// </summary>
        List<SubcribeGoodsItem> _selectAllGoodsList = new List<SubcribeGoodsItem>();
        public List<SubcribeGoodsItem> GoodsList
        {
            get
            {
                return _selectAllGoodsList;
            }
            set
            {
                if (object.Equals(GoodsList, value))
                {
                    return;
                }
                _selectAllGoodsList = value;
                RaisePropertyChanged("GoodsList");
            }
        }

        private bool _haveMore;
        public bool HaveMore
        {
            get
            {
                return _haveMore;
            }
            set
            {
                if (_haveMore == value)
                {
                    return;
                }
                _haveMore = value;
                RaisePropertyChanged("HaveMore");
            }
        }

        #region Command
        /// <summary>
        /// Detaches the handlers attached in LoadData before popping, so the goods entries no
        /// longer hold delegates pointing back to this view model.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
					foreach (SubcribeGoodsItem item in GoodsList)
					{
						// Removing a handler that was never attached is a no-op for .NET events,
						// so toggles for goods every student already holds are safe to include.
						item.PropertyChanged -= SelectAllGoodsSelectedChanged;
					}
					if (StudentList != null)
					{
						foreach (BatchSubscribeItem student in StudentList)
						{
							foreach (SubcribeGoodsItem item in student.GoodsList)
							{
								item.PropertyChanged -= StudentGoodsSelectedChanged;
							}
						}
					}

					await CoreMethods.PopPageModel(true, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand SubscribeCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (IsLoading)
                    {
                        tcs.SetResult(true);
                        return;
                    }

					// A cell counts only when it is both NoSubscribe and Selected; goods a student
					// already holds are Selected with NoSubscribe false, so they never enter an
					// order.
					if (!StudentList.Any(x => x.GoodsList.Any(y => y.NoSubscribe && y.Selected)))
					{
						await CoreMethods.DisplayAlert("提示", "没有选择任何订阅项", "确定");
						tcs.SetResult(true);
						return;
					}

                    IsLoading = true;

					List<BatchSubscribeData> batchStudents = new List<BatchSubscribeData>();
					foreach (BatchSubscribeItem item in StudentList)
					{
						List<string> codes = new List<string>();
						foreach (SubcribeGoodsItem good in item.GoodsList)
						{
							if (good.NoSubscribe && good.Selected)
							{
								codes.Add(good.GoodsCode);
							}
						}
						// Students with nothing new are left out. For example, three students
						// where one selected nothing produce a two-entry array.
						if (codes.Count > 0)
						{
							batchStudents.Add(new BatchSubscribeData() { student_id = item.StudentId, codes = codes });
						}
					}

					string encodedParam = JsonConvert.SerializeObject(batchStudents);
					// The JSON array is UTF-8 encoded, then Base64 encoded, and sent as the single
					// "data" parameter.
					encodedParam = Convert.ToBase64String(Encoding.UTF8.GetBytes(encodedParam));

                    Dictionary<string, string> param = new Dictionary<string, string>()
                    {
                        { "data", encodedParam }
                    };

                    RequestResult result = await RestService.SendRequest(param, "purchase", "calc_price");
                    if (result.Code != RequestResultCode.Success)
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                        IsLoading = false;
                        tcs.SetResult(true);
                        return;
                    }

					List<GoodsItemForDisplay> echo = null;

					// Any failure while parsing or pricing ends quietly: loading is cleared and no
					// alert or navigation happens.
					try
					{
						echo = JsonConvert.DeserializeObject<List<GoodsItemForDisplay>>(result.Data.ToString());

                        foreach (GoodsItemForDisplay ed in echo)
                        {
                            // Sale units come from the goods entry with the same code in
                            // _goodsList, and the default units string is used when no entry
                            // matches.
                            GoodsItem curr = _goodsList.FirstOrDefault(x => x.Code == ed.Code);
                            string units = "元/年";
                            if (curr != null)
                            {
                                units = CommonConstant.GetSaleUnits(curr.ValidTime);
                            }

                            ed.DisplayPrice = CommonConstant.GetDisplayPrice(ed.Price) + units;
                            // Price is in hundredths. For example, Price 9900 for 3 students gives
                            // 9900 * 3 / 100 = 297 as the total.
                            ed.TotalPrice = ed.Price * ed.Students.Count / 100d;
                        }
					}
					catch
					{
                        IsLoading = false;
						tcs.SetResult(true);
						return;
					}

					// Passes the class name and the priced list to the payment page, whose
					// returned PayResult arrives in ReverseInit.
					await CoreMethods.PushPageModel<AbacusZFPageViewModel>(new object[]
					{
                        AbacusToClassPageViewModel.SelectedClass.ClassName,
                        echo
					}, true, true);
					IsLoading = false;
					tcs.SetResult(true);
					return;
                });
            }
        }
        #endregion

        public override void Init(object initData)
        {
            base.Init(initData);

            LoadData(initData as IEnumerable<StudentInfo>);
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // Only a successful payment closes the page; any other result leaves it open for
            // another attempt.
            if (returnedData is PayResult)
            {
                if (((PayResult)returnedData).Result)
                {
                    CloseCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Filled on the background thread in LoadData and read later by SubscribeCommand to look
        /// up sale units.
        /// </summary>
        List<GoodsItem> _goodsList = new List<GoodsItem>();

        /// <summary>
        /// Runs both server requests inside Task.Run and blocks on their .Result there, posting
        /// alerts to the main thread. Every error path returns an empty student list and leaves
        /// selectAllList null, so GoodsList keeps its previous value.
        /// </summary>
        public async void LoadData(IEnumerable<StudentInfo> students)
        {
            IsLoading = true;


			List<SubcribeGoodsItem> selectAllList = null;
            StudentList = await Task.Run(() =>
				{
					RequestResult result = RestService.SendRequest(new Dictionary<string, string>()
					{
						{ "cid", AbacusToClassPageViewModel.SelectedClass.CourseId.ToString() }
					}, "purchase", "goods_list").Result;

					if (result.Code == RequestResultCode.Success && !string.IsNullOrEmpty(result.Data.ToString()))
					{
						_goodsList = JsonConvert.DeserializeObject<List<GoodsItem>>(result.Data.ToString());

						// Removes suite items in place. The i-- keeps the index on the element
						// that slid into the freed slot, so suites at positions 1 and 2 are both
						// removed.
						for (int i = 0; i < _goodsList.Count; i++)
						{
							if (_goodsList[i].IsSuit)
							{
								_goodsList.RemoveAt(i);
								i--;
							}
						}
					}
					else if (result.Code == RequestResultCode.ErrorParam)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
						});
						return new List<BatchSubscribeItem>();
					}
					else
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await CoreMethods.DisplayAlert("提示", "获取订阅项失败", "确定");
						});
						return new List<BatchSubscribeItem>();
					}
					// With no students there are no rows, and the request for held goods is never
					// made.
					if (students != null)
					{
						List<BatchSubscribeItem> batchItems = students.Select(x => new BatchSubscribeItem()
						{
							Name = x.Remark,
							HeadImage = x.HeadImage,
							StudentId = x.Id,
							GoodsCount = _goodsList.Count,
							GoodsList = _goodsList.Select(y =>
							{
								SubcribeGoodsItem item = new SubcribeGoodsItem
								{
									GoodsId = y.Id,
									GoodsCode = y.Code,
									GoodsName = y.Name
								};
								// Each cell gets the handler so that toggling one student's goods
								// can update that goods' column toggle.
								item.PropertyChanged += StudentGoodsSelectedChanged;
								return item;
							}).ToList()
						}).ToList();

						// Loads held goods synchronously inside this background task; if that
						// request fails, all rows built so far are discarded.
						if (!LoadStudentSubscribedFuncs(batchItems).Result)
						{
							return new List<BatchSubscribeItem>();
						}

						selectAllList = _goodsList.Select(y =>
						{
							SubcribeGoodsItem item = new SubcribeGoodsItem
							{
								GoodsId = y.Id,
								GoodsCode = y.Code,
								GoodsName = y.Name
							};

							// A toggle is NoSubscribe when any student lacks the goods. First
							// always finds a match because every student's list is built from the
							// same _goodsList. Goods every student holds start Selected.
							item.NoSubscribe = batchItems.Any(x => x.GoodsList.First(z => z.GoodsId == y.Id).NoSubscribe);

							item.Selected = !item.NoSubscribe;
							if (item.NoSubscribe)
							{
								// Toggles for goods that everyone already holds get no handler, so
								// they never push changes onto cells.
								item.PropertyChanged += SelectAllGoodsSelectedChanged;
							}
							return item;
						}).ToList();

						return batchItems;
					}
					else
					{
						return new List<BatchSubscribeItem>();
					}
				});
			

			// For each toggle not yet selected, setting Selected to true runs
			// SelectAllGoodsSelectedChanged, which selects every unheld cell in that column. The
			// page therefore opens with all unheld goods chosen.
			if (selectAllList != null)
			{
                GoodsList = selectAllList;
				foreach (SubcribeGoodsItem item in GoodsList)
				{
					if (!item.Selected)
					{
						item.Selected = true;
					}
				}
            }

			

            	IsLoading = false;
        }

		/// <summary>
		/// Requests the goods already granted to the students, keyed by the class Id rather than
		/// the CourseId used for goods_list. Enabled grants become not-NoSubscribe and Selected,
		/// and _internalUpdate keeps StudentGoodsSelectedChanged from reacting to these writes.
		/// </summary>
		private Task<bool> LoadStudentSubscribedFuncs(List<BatchSubscribeItem> batchItems)
		{
			return Task.Run(() =>
			{
				RequestResult result = RestService.SendRequest(new Dictionary<string, string>()
				{
					{ "cid", AbacusToClassPageViewModel.SelectedClass.Id.ToString()}
				}, "class", "student_granted_func").Result;

				if (result.Code != RequestResultCode.Success)
				{
					Device.BeginInvokeOnMainThread(async () =>
				   {
					   await CoreMethods.DisplayAlert("提示", result.Data.ToString(), "确定");
				   });
					return false;
				}

				string value = result.Data.ToString();
				// An empty payload means nothing is held yet; it is not treated as an error.
				List<UserFeeBasedFunction> functions = string.IsNullOrEmpty(value) ? new List<UserFeeBasedFunction>() : JsonConvert.DeserializeObject<List<UserFeeBasedFunction>>(value);

				_internalUpdate = true;

				foreach (UserFeeBasedFunction data in functions)
				{
					if (data.Enabled)
					{
						// Grants for users or goods that are not in the rows are ignored.
						BatchSubscribeItem student = batchItems.FirstOrDefault(x => x.StudentId == data.UserId);
						if (student != null)
						{
							SubcribeGoodsItem item = student.GoodsList.FirstOrDefault(x => x.GoodsId == data.GoodsId);

							if (item != null)
							{
								item.NoSubscribe = false;
								item.Selected = true;
							}
						}
					}
				}

				_internalUpdate = false;

				return true;
			});
		}

		private bool _internalUpdate = false;

		/// <summary>
		/// Selecting a cell turns its column toggle on only when every student's cell for that
		/// goods is now selected, and held cells count as selected. Deselecting a cell turns the
		/// toggle off. For example, with three students and two cells already on, selecting the
		/// third turns the toggle on. The flag stops the toggle's own handler from writing back to
		/// the cells.
		/// </summary>
		private void StudentGoodsSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_internalUpdate || e.PropertyName != "Selected" || GoodsList.Count == 0)
			{
				return;
			}
			_internalUpdate = true;
			SubcribeGoodsItem item = sender as SubcribeGoodsItem;
			if (item.Selected)
			{
				GoodsList.First(x => x.GoodsId == item.GoodsId).Selected = !StudentList.Any(x => !x.GoodsList.First(y => y.GoodsId == item.GoodsId).Selected);
			}
			else
			{
				GoodsList.First(x => x.GoodsId == item.GoodsId).Selected = false;
			}
			_internalUpdate = false;

		}

		/// <summary>
		/// Copies the toggle's state to every student cell for that goods that is still unheld;
		/// held cells keep their selection.
		/// </summary>
		private void SelectAllGoodsSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_internalUpdate || e.PropertyName != "Selected")
			{
				return;
			}
			_internalUpdate = true;
			SubcribeGoodsItem item = sender as SubcribeGoodsItem;

			foreach (BatchSubscribeItem student in StudentList)
			{
				SubcribeGoodsItem curr = student.GoodsList.First(x => x.GoodsId == item.GoodsId);
				if (curr.NoSubscribe)
				{
					curr.Selected = item.Selected;
				}
			}

			_internalUpdate = false;
		}
	}
}
