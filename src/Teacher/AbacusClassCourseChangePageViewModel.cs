/*
 * Lets the user pick a new course for a class through three dependent lists: series, book type and
 * course, all filtered by Parent_id from static lists on HomeworkCourse. Setting SeriesSelected
 * rebuilds the book types and picks the first one, which rebuilds the courses and resets
 * CourseTypeSelected to 0. Any series change therefore lands on the first course beneath it.
 * Submitting opens a confirmation alert, and when it returns confirmed, ReverseInit puts the
 * chosen course Id into the alert and closes this popup with it as the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using FreshMvvm;
using Xamarin.Forms;

using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Shared;

namespace RaldeVik.Teacher
{
    public class AbacusClassCourseChangePageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Set from Init and used here only to show the class's current book name.
        /// </summary>
        ClassInfo _currentClass = null;

        List<HomeworkCourse> _homeworkSeriesList;
        public List<HomeworkCourse> HomeworkSeriesList
        {
            get
            {
                return _homeworkSeriesList;
            }
            private set
            {
                if (object.Equals(HomeworkSeriesList, value))
                {
                    return;
                }
                _homeworkSeriesList = value;
                RaisePropertyChanged("HomeworkSeriesList");
            }
        }

        /// <summary>
        /// -1 means nothing is chosen yet. The setter rebuilds the dependent lists before raising
        /// its own change, so bindings see the new lists together with the new index.
        /// </summary>
        private int _seriesSelected = -1;
        public int SeriesSelected
        {
            get
            {
                return _seriesSelected;
            }
            set
            {
                if (_seriesSelected == value)
                {
                    return;
                }
                _seriesSelected = value;
                OnSeriesSelectedChanged();
                RaisePropertyChanged("SeriesSelected");
            }
        }

        List<HomeworkCourse> _bookTypeList;
        public List<HomeworkCourse> BookTypeList
        {
            get
            {
                return _bookTypeList;
            }
            private set
            {
                if (object.Equals(BookTypeList, value))
                {
                    return;
                }
                _bookTypeList = value;
                RaisePropertyChanged("BookTypeList");
            }
        }

        /// <summary>
        /// Like SeriesSelected, its setter rebuilds the dependent course list before raising its
        /// own change.
        /// </summary>
        private int _typeSelected = -1;
        public int TypeSelected
        {
            get
            {
                return _typeSelected;
            }
            set
            {
                if (_typeSelected == value)
                {
                    return;
                }
                _typeSelected = value;
                OnTypeSelectedChanged();
                RaisePropertyChanged("TypeSelected");
            }
        }

        List<HomeworkCourse> _courseTypeList;
        public List<HomeworkCourse> CourseTypeList
        {
            get
            {
                return _courseTypeList;
            }
            private set
            {
                if (object.Equals(CourseTypeList, value))
                {
                    return;
                }
                _courseTypeList = value;
                RaisePropertyChanged("CourseTypeList");
            }
        }

        /// <summary>
        /// Starts at 0 because every rebuild of CourseTypeList points the selection at its first
        /// course.
        /// </summary>
        private int _courseTypeSelected = 0;
        public int CourseTypeSelected
        {
            get
            {
                return _courseTypeSelected;
            }
            set
            {
                if (_courseTypeSelected == value)
                {
                    return;
                }
                _courseTypeSelected = value;
                RaisePropertyChanged("CourseTypeSelected");
            }
        }

        private string _currentCourseName;
        public string CurrentCourseName
        {
            get
            {
                return _currentCourseName;
            }
            set
            {
                if (String.Equals(_currentCourseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentCourseName = value;
                RaisePropertyChanged("CurrentCourseName");
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Expects a ClassInfo; CurrentCourseName shows its current book until a new course is
            // confirmed.
            _currentClass = initData as ClassInfo;
            CurrentCourseName = _currentClass.CurrentBook;
            LoadData();
        }

        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            // Acts only on a confirmed UpgradeClass alert; any other returned data leaves the
            // popup open.
            if (returnedData is AlertData alert)
            {
                if (alert.AlertType == AlertType.UpgradeClass && alert.Result)
                {
                    // The chosen course Id is handed back to the caller through alert.Data.
                    alert.Data = CourseTypeList[CourseTypeSelected].Id;
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(alert, false);
                }
            }
        }

        private void LoadData()
        {
            // If the static series list is empty, no index is set and the book and course lists
            // stay null.
            HomeworkSeriesList = HomeworkCourse.HomeworkSeriesList;
            if (HomeworkSeriesList.Count > 0)
            {
                SeriesSelected = 0;
            }
        }

        private void OnSeriesSelectedChanged()
        {
            try
            {
                // An out-of-range index, such as -1, throws inside the filter. The empty catch
                // swallows it and leaves the lists unchanged.
                BookTypeList = HomeworkCourse.BookTypeList.Where(x => x.Parent_id == HomeworkSeriesList[SeriesSelected].Id).ToList();
                if (BookTypeList.Count > 0)
                {
                    // When TypeSelected is already 0, for example when switching between two
                    // series, the setter returns early without rebuilding. The explicit call after
                    // it makes sure the courses are rebuilt anyway.
                    TypeSelected = 0;
                    OnTypeSelectedChanged();
                }
                else
                {
                    // A series without book types has no courses either.
                    CourseTypeList = new List<HomeworkCourse>();
                }
            }
            catch
            {
            }
        }

        private void OnTypeSelectedChanged()
        {
            try
            {
                CourseTypeList = HomeworkCourse.CourseTypeList.Where(x => x.Parent_id == BookTypeList[TypeSelected].Id).ToList();
                // The same early return applies here: if the selection was already 0, no change is
                // raised even though the list was replaced.
                CourseTypeSelected = 0;
            }
            catch
            {
            }
        }

        #region Command

        public ICommand SubmitButtonClickedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (item, tcs) =>
                {
                    // This check ensures ReverseInit can index CourseTypeList[CourseTypeSelected]
                    // once the alert returns.
                    if (CourseTypeList == null || CourseTypeList.Count == 0)
                    {
                        await CoreMethods.DisplayAlert("", "请选择册别", "确定");
                        tcs.SetResult(true);
                        return;
                    }
                    // The alert carries only its type; it comes back through ReverseInit with
                    // Result set.
                    await CoreMethods.PushPageModel<AbacusCustomAlertPageViewModel>(new AlertData()
                    {
                        AlertType = AlertType.UpgradeClass
                    }, false, true);
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Hands the command parameter back to the caller as the popup's result.
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(obj, true);
                    tcs.SetResult(true);
                });
            }
        }
        #endregion
    }
}
