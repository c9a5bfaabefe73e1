/*
 * Two orientation choices for an icon button, implicitly numbered 0 and 1.
 */
namespace GaldaLin.TouchApp.Viewer.Android
{
    public enum IconButtonType
    {
        Horizontal,
        Vertical
    }
}
