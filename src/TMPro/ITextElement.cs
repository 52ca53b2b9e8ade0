using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Interface for components that can take part in the layout rebuild process.
    /// </summary>
    public interface ITextElement
    {
        /// <summary>
        /// Function used to evaluate and compute font size.
        /// </summary>
        /// <param name="update"></param>
        void Rebuild(CanvasUpdate update);


        UnityEngine.Material sharedMaterial {
            get;
        }

        /// <summary>
        /// GetInstanceID matches UnityEngine.Object's method, so a Unity component satisfies it
        /// without code.
        /// </summary>
        int GetInstanceID();
    }
}
