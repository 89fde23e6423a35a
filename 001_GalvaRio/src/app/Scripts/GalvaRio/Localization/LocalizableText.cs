/*
 * Sets the Text on this GameObject once, in Start. The string comes from translateKey, read from
 * the default table or from the named asset when assetName is set, and is optionally wrapped in
 * format.
 */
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
            string translatedText;
            if (string.IsNullOrEmpty(assetName))
            {
                translatedText = LocalizeReader.GetString(translateKey);
            }
            else
            {
                translatedText = LocalizeReader.GetStringExtra(assetName, translateKey);
            }
            // The translation fills {0} in format; for example, format "Lv. {0}" with translation
            // "Hero" gives "Lv. Hero".
            if (!string.IsNullOrEmpty(format))
            {
                translatedText = string.Format(format, translatedText);
            }
            return translatedText;
        }
    }
}
