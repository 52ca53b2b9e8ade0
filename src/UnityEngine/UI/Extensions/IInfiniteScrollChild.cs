/*
 * Lets a scroll view tell an item when it becomes centered.
 */
namespace UnityEngine.UI.Extensions
{
    public interface IInfiniteScrollChild
    {
        void OnScrollCentered ();
    }
}
