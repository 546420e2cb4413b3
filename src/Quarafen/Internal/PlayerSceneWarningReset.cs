using UnityEngine;
namespace Quarafen.Internal
{
    [ExecuteInEditMode]
    public class PlayerSceneWarningReset : MonoBehaviour
    {
        void Awake()
        {
            // Hides the component and removes it as soon as it wakes, in edit mode as well as play
            // mode; edit mode allows only an immediate destroy.
            this.hideFlags = HideFlags.HideInInspector;
            if (Application.isPlaying)
                Destroy(this);
            else
                DestroyImmediate(this);
        }
    }
}
