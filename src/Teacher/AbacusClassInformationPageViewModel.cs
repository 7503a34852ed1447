using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// Class statistics: the class's current unit and each student's figures in it. Changing the
    /// unit makes it the class's current unit and shows its figures.
    /// </summary>
    public class AbacusClassInformationPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Closes the page's unit dialog once the new unit is set.
        /// </summary>
        public event Action CloseControl;

        private ClassInfo _classInfo;
        public ClassInfo ClassInfo { get { return _classInfo; } set { if (Equals(_classInfo, value)) return; _classInfo = value; RaisePropertyChanged(nameof(ClassInfo)); } }
        private int _unitNum = 1;
        public int UnitNum { get { return _unitNum; } set { if (_unitNum == value) return; _unitNum = value; RaisePropertyChanged(nameof(UnitNum)); } }
        private int _maxUnitNum = 1;
        public int MaxUnitNum { get { return _maxUnitNum; } set { if (_maxUnitNum == value) return; _maxUnitNum = value; RaisePropertyChanged(nameof(MaxUnitNum)); } }
        private List<ClassRankingItem> _studentsInfo;
        public List<ClassRankingItem> StudentsInfo { get { return _studentsInfo; } set { if (Equals(_studentsInfo, value)) return; _studentsInfo = value; RaisePropertyChanged(nameof(StudentsInfo)); } }

        public override void Init(object initData)
        {
            base.Init(initData);
            // initData is the ClassInfo of the details page.
            ClassInfo = initData as ClassInfo;
            _ = LoadUnitInfo(new Dictionary<string, string> { { "cid", ClassInfo.Id.ToString() } }, "unit_info");
        }

        /// <summary>
        /// unit_info and set_unit both answer the unit, the number of units and the students'
        /// figures; false when the call failed (its message is shown).
        /// </summary>
        private async Task<bool> LoadUnitInfo(Dictionary<string, string> data, string action)
        {
            var reqResult = await RestService.SendRequest(data, "class", action);
            if (reqResult.Code == RequestResultCode.Success)
            {
                var info = JsonConvert.DeserializeAnonymousType(reqResult.Data.ToString(), new { unit_num = 0, max_unit_num = 0, students = new List<ClassRankingItem>() });
                MaxUnitNum = info.max_unit_num;
                UnitNum = info.unit_num;
                StudentsInfo = info.students;
                return true;
            }
            await CoreMethods.DisplayAlert("错误", reqResult.Data.ToString(), "确定");
            return false;
        }

        public ICommand ReviseUnitCommand
        {
            get
            {
                return new FreshAwaitCommand(async (unit, tcs) =>
                {
                    if (await LoadUnitInfo(new Dictionary<string, string> { { "cid", ClassInfo.Id.ToString() }, { "unit", unit.ToString() } }, "set_unit"))
                    {
                        CloseControl?.Invoke();
                    }
                    tcs.SetResult(true);
                });
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new FreshAwaitCommand(async (_, tcs) =>
                {
                    // The page was pushed modally by the details page.
                    await CoreMethods.PopPageModel(true, true);
                    tcs.SetResult(true);
                });
            }
        }
    }
}
