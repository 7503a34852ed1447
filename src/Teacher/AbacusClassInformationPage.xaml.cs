/*
 * Code-behind for a page where the user picks a new unit number in a popup. Tapping the revise
 * button copies the view model's UnitNum into a local counter. The add and subtract buttons step
 * that counter between 1 and MaxUnitNum, dimming and disabling each button at its limit.
 * Confirming sends the counter to ReviseUnitCommand unless it equals the current value. The popup
 * fades out from the cancel button, the back button, or the view model's CloseControl event, which
 * is subscribed when the binding context changes.
 */
using FreshMvvm;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AbacusClassInformationPage : ContentPage
  {
    public AbacusClassInformationPageViewModel _vm;

    /// <summary>
    /// Working copy edited by the buttons; the view model only receives it on confirm.
    /// </summary>
    private int TemporaryUnitNum;//暂时存储修改单元数
    /// <summary>
    /// True while the popup is open, so a back press closes the popup instead of leaving the page.
    /// </summary>
    private bool _isControl;//控制中
    public AbacusClassInformationPage()
    {
      InitializeComponent();
      NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      // The cast yields null for any other context type, and then no handler is attached.
      _vm = BindingContext as AbacusClassInformationPageViewModel;
      //为viewmodel添加控件关闭动画
      if (_vm != null) _vm.CloseControl += CloseControl;
    }

    #region 页面控制
    protected override bool OnBackButtonPressed()
    {
      if (_isControl)
      {
        CloseControl();
        // Returning true consumes the back press.
        return true;
      }
      return base.OnBackButtonPressed();
    }

    /// <summary>
    /// 显示修改单元弹框
    /// </summary>
    private void ReviseUnitButton_Tapped(object sender, EventArgs e)
    {
      _isControl = true;
      // Both buttons are set from this starting value; for example, with UnitNum 1 and MaxUnitNum
      // 5, minus is disabled and plus stays enabled.
      TemporaryUnitNum = _vm.UnitNum;
      _temporaryUnitNum.Text = TemporaryUnitNum.ToString();

      //控制增减按钮
      if (TemporaryUnitNum == _vm.MaxUnitNum)
      {
        _addBtn.Opacity = 0.5;
        _addBtn.IsEnabled = false;
      }
      else
      {
        _addBtn.Opacity = 1;
        _addBtn.IsEnabled = true;
      }

      if (TemporaryUnitNum == 1)
      {
        _subBtn.Opacity = 0.5;
        _subBtn.IsEnabled = false;
      }
      else
      {
        _subBtn.Opacity = 1;
        _subBtn.IsEnabled = true;
      }


      // Made visible first so that the fade-in can be seen.
      _controlGroup.IsVisible = true;
      _controlGroup.FadeTo(1,100); //动画
    }

    /// <summary>
    /// 单元增加
    /// </summary>
    private void AddButton_Tapped(object sender, EventArgs e)
    {
      // The guard keeps the counter at or below MaxUnitNum.
      if (TemporaryUnitNum < _vm.MaxUnitNum)
      {
        _subBtn.Opacity = 1;
        _subBtn.IsEnabled = true;
        _temporaryUnitNum.Text = ++TemporaryUnitNum + "";

        //达到单元最大值,关闭加按钮
        if (TemporaryUnitNum == _vm.MaxUnitNum)
        {
          _addBtn.Opacity = 0.5;
          _addBtn.IsEnabled = false;
        }
      }
    }

    /// <summary>
    /// 单元减少
    /// </summary>
    private void Subtract_Tapped(object sender, EventArgs e)
    {
      if (TemporaryUnitNum > 1)
      {
        _addBtn.Opacity = 1;
        _addBtn.IsEnabled = true;
        _temporaryUnitNum.Text = --TemporaryUnitNum + "";


        //达到单元最小值,关闭减按钮
        if (TemporaryUnitNum == 1)
        {
          _subBtn.Opacity = 0.5;
          _subBtn.IsEnabled = false;
        }
      }
    }

    /// <summary>
    /// 关闭修改单元弹框
    /// </summary>
    private async void CloseControl()
    {
      // Visibility and the flag are reset only after the 100 ms fade finishes.
      await _controlGroup.FadeTo(0, 100);
      _controlGroup.IsVisible = false;
      _isControl = false;
    }

    /// <summary>
    /// 取消修改
    /// </summary>
    private void CloseBtn_Tapped(object sender, EventArgs e)
    {
      CloseControl();
    }

    /// <summary>
    /// 修改单元
    /// </summary>
    private void ConfirmBtn_Tapped(object sender, EventArgs e)
    {
      // An unchanged value only shows an alert and leaves the popup open.
      if (TemporaryUnitNum == _vm.UnitNum)
      {
        DisplayAlert("提示", "单元未改变", "确定");
      }
      else
      {
        _vm?.ReviseUnitCommand.Execute(TemporaryUnitNum);
      }
    }
    #endregion
  }
}
