using Xamarin.Forms;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// The entry of the login fields, whose border is the Frame around it.
    /// </summary>
    public class NoBorderEntry : Entry
    {
    }
}
