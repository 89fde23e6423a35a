using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GalvaRio.Localization
{
    [RequireComponent(typeof(Text))]
    public class LocalizableText : MonoBehaviour
    {
        [SerializeField]
        protected string translateKey;
        protected Text textComponent;
        [SerializeField]
        protected string format = string.Empty;
        [SerializeField]
        protected string assetName = string.Empty;
        void Awake()
        {
            textComponent = GetComponent<Text>();
        }

        void Start()
        {
            textComponent.text = GetTranslateText();
        }

        protected virtual string GetTranslateText()
        {
            string tlatedText;
            if (string.IsNullOrEmpty(assetName))
            {
                tlatedText = LocalizeReader.GetString(translateKey);
            }
            else
            {
                tlatedText = LocalizeReader.GetStringExtra(assetName, translateKey);
            }
            if (!string.IsNullOrEmpty(format))
            {
                tlatedText = string.Format(format, tlatedText);
            }
            return tlatedText;
        }
    }
}
