namespace RaldeVik.Teacher
{
	public partial class AbacusAddTeacherPage : global::RaldeVik.Shared.Control.CustomPopupPage
	{
		public AbacusAddTeacherPage()
		{
			InitializeComponent();
			// Keeps the popup in place when the phone-number keyboard opens.
			HasKeyboardOffset = false;
		}
	}
}
