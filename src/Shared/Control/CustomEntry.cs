using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// The entry of the account pages; a platform renderer may style it.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
