// Replaces Syncfusion.DataSource's GroupDescriptor: groups items by the value of one property.
namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }
}
