/*
 * Shows a searchable list of classes. When the search entry completes, a filter is attached to the
 * list's data source and re-run. The filter keeps a row whose teacher name, teacher username or
 * class name contains the entry text, ignoring case.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RaldeVik.Shared.Service;

namespace RaldeVik.Teacher
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AbacusClassesListPage : ContentPage
	{
		AbacusClassesListPageViewModel _vm;
		public AbacusClassesListPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			// Only the top margin changes, raised to at least RaldeVikApp.SafeTopMargin; the other
			// sides stay as set.
			_mainCont.Margin = new Thickness(_mainCont.Margin.Left,
			                                 Math.Max(RaldeVikApp.SafeTopMargin,_mainCont.Margin.Top),
			                                 _mainCont.Margin.Right,
			                                 _mainCont.Margin.Bottom);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			_vm = BindingContext as AbacusClassesListPageViewModel;
		}





		//点击搜索
		void CustomEntry_Completed(object sender, EventArgs e)
		{
			// Until the list has a data source, completing a search does nothing.
			if (_listview.DataSource != null)
			{
				_listview.DataSource.Filter = FilterClasses;
				_listview.DataSource.RefreshFilter();
			}
		}
		bool FilterClasses(object obj)
		{
			// Empty entry text lets every row through, so clearing the box and completing restores
			// the full list.
			if (_entry == null || string.IsNullOrEmpty(_entry.Text))
				return true;
			else
			{
				var model = obj as ClassInfoWithTeacher;
				var filterString = _entry.Text.ToLower();
				// Both sides are lowered, so "li" matches a teacher named "Lina"; ClassName is
				// null-checked before use.
				return model.TeacherInformation.Name.ToLower().Contains(filterString) ||
					model.TeacherInformation.Username.ToLower().Contains(filterString) ||
					(model.ClassName != null && model.ClassName.ToLower().Contains(filterString));
			}
		}


	}
}
