/*
 * Common base for dynamic UI elements: SetInitialValue stores the key and parameter, which
 * overriding subclasses read after calling it.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public abstract class DynamicUIElementBase : MonoBehaviour {
        protected string key;
        protected object parameter;

        protected virtual void Awake() {
        }

        public virtual void SetInitialValue(string newKey, object newParam) {
            key = newKey;
            parameter = newParam;
        }
    }
}
