/*
 * Declares six screen areas: top and bottom rows, each split left, center and right.
 */
namespace PictureSetViewLite
{
    /// <summary>
    /// 画面の領域
    /// </summary>
    public enum DividedArea
    {
        TOP_LEFT,
        TOP_CENTER,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT,
    }
}
