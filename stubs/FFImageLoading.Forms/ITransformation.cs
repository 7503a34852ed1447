// Replaces FFImageLoading's ITransformation (in its core assembly upstream; here in
// FFImageLoading.Forms, which FFImageLoading.Transformations references): a change applied to a
// CachedImage's picture once it has a size.
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        /// <summary>
        /// Applies the change to image, which fills host, both laid out at width x height.
        /// </summary>
        void Transform(Grid host, Image image, double width, double height);
    }
}
