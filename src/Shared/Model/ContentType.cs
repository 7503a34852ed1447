/*
 * Lists text, LaTeX and image content kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace RaldeVik.Shared.Model
{
    public enum ContentType
    {
        Text,
        Latex,
        Image,
    }
}
