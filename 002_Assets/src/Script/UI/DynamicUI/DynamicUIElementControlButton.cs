/*
 * A command button. SetInitialValue takes a SceneCommandModel, shows the sprite for its command
 * type, and each click runs that command with its stored parameters.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIElementControlButton : DynamicUIElementBase {

        [SerializeField]
        Image buttonImage;
        [SerializeField]
        Button actionButton;

        Model.SceneCommandModel sceneCommand;

        protected override void Awake() {
            base.Awake();
            actionButton.onClick.AddListener(ExecuteEvent);
        }


        public override void SetInitialValue(string newKey, object newParam) {
            base.SetInitialValue(newKey, newParam);

            // A parameter of any other type makes this cast throw.
            sceneCommand = (Model.SceneCommandModel)newParam;
            buttonImage.sprite = DefaultMediaAssetContainer.GetSprite(sceneCommand.type);
        }


        protected void ExecuteEvent() {
            CommandExecuter.ExecuteCommand(sceneCommand.type, sceneCommand.parameters);
        }
    }
}
