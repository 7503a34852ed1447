/*
 * Popup page whose constructor loads its XAML layout and disables HasKeyboardOffset.
 */
using RaldeVik.Shared.Control;

namespace RaldeVik.Teacher
{
	public partial class AbacusAddTeacherPage : CustomPopupPage
	{
		public AbacusAddTeacherPage()
		{
			InitializeComponent();
			HasKeyboardOffset = false;
		}
	}
}
