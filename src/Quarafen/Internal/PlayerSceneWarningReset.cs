using UnityEngine;
namespace Quarafen.Internal
{
    [ExecuteInEditMode]
    public class PlayerSceneWarningReset : MonoBehaviour
    {
        void Awake()
        {
            // Hides the component and removes it as soon as it wakes, in edit mode as well as play
            // mode.
            this.hideFlags = HideFlags.HideInInspector;
            Destroy(this);
        }
    }
}
