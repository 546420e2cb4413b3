/*
 * Base classes for single scene instances. Instance finds and caches an object of type T, and
 * MasterSingleton keeps one copy alive across scene loads while destroying the others.
 */
using UnityEngine;

namespace Quarafen.Internal {
    public abstract class Singleton<T>: MonoBehaviour where T : MonoBehaviour {
        protected static T _instance;

        public static T Instance {
            get {
                // A destroyed instance compares equal to null in Unity, so the cache is refilled
                // by a new search. With no object of type T, Instance returns null.
                if (_instance == null) {
                    _instance = (T)FindObjectOfType(typeof(T));
                }
                return _instance;
            }
        }
    }

    public abstract class MasterSingleton<T>: Singleton<T> where T : MonoBehaviour {
        protected void InitializeBase() {
            // Any copy other than the cached one destroys its GameObject and returns before
            // DontDestroyOnLoad and Initialize.
            if (Instance != this) {
                Destroy(gameObject);
                return;
            }

            if (_instance == null) {
                _instance = (T)FindObjectOfType(typeof(T));
            }

            DontDestroyOnLoad(this.gameObject);
            Initialize();
        }

        // Implement this method instead of Awake
        protected virtual void Initialize() { }
    }

    public abstract class DependentSingleton<T>: Singleton<T> where T : MonoBehaviour {
        // For singletons dependent on a master singleton, implement their code in their Awake method
    }
}
