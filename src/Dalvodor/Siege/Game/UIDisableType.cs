/*
 * Two ways to disable UI: disabling a canvas or deactivating a GameObject.
 */
namespace Dalvodor.Siege.Game
{
    public enum UIDisableType
    {
        CanvasDisable,
        GameObjectDeactivate
    }
}
