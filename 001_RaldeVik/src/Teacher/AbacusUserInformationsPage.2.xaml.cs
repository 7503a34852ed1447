using RaldeVik.Shared.Control;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Shared.Util;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
	public partial class AbacusUserInformationsPage : CustomPopupPage
	{
		public AbacusUserInformationsPage()
		{
			// Named elements such as _codeContainer and NameEntry exist only after this call.
			InitializeComponent();
		}
	}
}
