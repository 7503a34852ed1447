/*
 * Lists media kinds (video, image, PPT, PDF) with fixed integer codes; None is zero.
 */
namespace RaldeVik.Shared.Model
{
    public enum CodeContentType
    {
        None = 0,
        Video = 1,
        Image = 2,
        PPT = 3,
        PDF = 4,
    }
}
