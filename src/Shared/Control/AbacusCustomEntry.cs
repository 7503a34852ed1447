using Xamarin.Forms;

namespace RaldeVik.Shared.Control
{
    /// <summary>
    /// The entry of the abacus popups; a platform renderer may style it.
    /// </summary>
    public class AbacusCustomEntry : Entry
    {
    }
}
