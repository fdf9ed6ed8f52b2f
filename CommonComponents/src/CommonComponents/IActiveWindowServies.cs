/*
 * Supplies the currently active window as an untyped object.
 */
namespace CommonComponents
{
    public interface IActiveWindowServies
    {
        object GetActiveWindow();
    }
}
