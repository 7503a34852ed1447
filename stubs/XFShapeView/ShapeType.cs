// Replaces XFShapeView's ShapeType: the shapes ShapeView draws.
namespace XFShapeView
{
    public enum ShapeType
    {
        Box,
        Circle
    }
}
