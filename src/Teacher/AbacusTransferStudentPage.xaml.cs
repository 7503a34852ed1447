/*
 * Popup page that routes the back button to the bound view model's close command and filters a
 * class list by the entry's text. The view model is captured whenever the binding context changes.
 */
using RaldeVik.Shared.Control;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RaldeVik.Teacher
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AbacusTransferStudentPage : CustomPopupPage
  {
    AbacusTransferStudentPageViewModel _vm;
    public AbacusTransferStudentPage()
    {
      InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      // If the context is another type, this becomes null and the back button falls back to the
      // base behavior.
      _vm = BindingContext as AbacusTransferStudentPageViewModel;
    }
    protected override bool OnBackButtonPressed()
    {
      if(_vm != null)
      {
        _vm.ClosedCommand.Execute(null);
        // Returning true marks the press as handled, so the default back navigation is skipped.
        return true;
      }
      else
        return base.OnBackButtonPressed();
    }

    void CustomEntry_Completed(object sender, EventArgs e)
    {
      if(_listview.DataSource != null)
      {
        _listview.DataSource.Filter = FilterClasses;
        // FilterClasses reads the entry text each time it runs, so refreshing reapplies the latest
        // text.
        _listview.DataSource.RefreshFilter();
      }
    }

    bool FilterClasses(object obj)
    {
      if(_entry == null || string.IsNullOrEmpty(_entry.Text))
        return true;

      var item = obj as ClassInfoWithTeacher;
      var text = _entry.Text.ToLower();
      // Both sides are lowercased, so typing "ann" matches a teacher named "Joanna".
      return item.TeacherInformation.Name.ToLower().Contains(text) ||
          item.TeacherInformation.Username.ToLower().Contains(text) ||
          (item.ClassName != null && item.ClassName.ToLower().Contains(text));
    }

  }
}
