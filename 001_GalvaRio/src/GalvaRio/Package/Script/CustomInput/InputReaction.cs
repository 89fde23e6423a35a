using UnityEngine;

namespace GalvaRio.CustomInput {
    // Base of the reactions; binds itself at Start to the input source set in the inspector.
    public abstract class InputReaction : MonoBehaviour {
        [SerializeField]
        protected GameObject autoBindInputSource;

        protected virtual void Awake() {
        }

        protected virtual void Start() {
            if (autoBindInputSource != null) {
                AutoBind(autoBindInputSource);
            }
        }

        protected virtual void AutoBind(GameObject inputSource) {
        }
    }
}
