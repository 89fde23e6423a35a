/*
 * Drives the prepare screen's status display. Each setter applies one state to every object in its
 * inspector array. It keeps the progress fraction and the total size so that rolling-text macros
 * such as [percent], [targetmb] and [mb] can be filled in. The error display is one-shot: after
 * the first non-empty message, later calls are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.Model;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.ScenePrepare
{
public class PrepareStatusController : MonoBehaviour
{
    [Header("loading Anim")]
    [SerializeField] private GameObject[] loadingAnimGOGroup;

    [Header("rolling")]
    [SerializeField] private GameObject[] rollingTextArea;
    [SerializeField] private RollingTextScript[] rollingTexts;


    [Header("progress")]
    [SerializeField] private GameObject[] progressObj;
    [SerializeField] private RectTransform[] progressIndicator;
    [SerializeField] private Text[] progressText;


    [Header("error")]
    [SerializeField] private GameObject[] errorAreaObject;
    [SerializeField] private Text[] errorText;


    /// <summary>
    /// Fraction from 0 to 1 derived from the integer percent in SetProgressPercent; ReplaceText
    /// reads it.
    /// </summary>
    private float percentFloat;
    /// <summary>
    /// Zero until SetTotalSize is called, which makes [targetmb] show a placeholder.
    /// </summary>
    private float totalSize;

    private bool errorShowed;


    private void Awake()
    {
        errorShowed = false;
    }


    public void SetEnableLoadingAnim(bool shouldEnable)
    {
        if (loadingAnimGOGroup.Length > 0)
        {
            foreach (var item in loadingAnimGOGroup)
            {
                item.SetActive(shouldEnable);
            }
        }
    }

    /// <summary>
    /// A null or empty group, or no rolling text components, hides every rolling area. Otherwise
    /// the areas are shown and each component gets the groups together with ReplaceText to resolve
    /// macros.
    /// </summary>
    public void SetRollingText(RollingTextGroupModel[] textGroup)
    {
        if(textGroup == null || textGroup.Length <= 0 || rollingTexts.Length <= 0)
        {
            foreach (var item in rollingTextArea)
            {
                if (item != null)
                {
                    item.SetActive(false);
                }
            }

            return;
        }

        foreach (var item in rollingTextArea)
        {
            if (item != null)
            {
                item.SetActive(true);
            }
        }



        foreach (var item in rollingTexts)
        {
            if (item != null)
            {
                item.SetTextList(textGroup, ReplaceText);
            }
        }
    }

    /// <summary>
    /// Trim strips every leading and trailing bracket, so "[percent]" becomes "percent". For
    /// example, progress 45 gives percentFloat 0.45 and "[percent]" yields "45". "mb" estimates the
    /// downloaded amount as totalSize × fraction. An unknown macro comes back without its brackets.
    /// </summary>
    private string ReplaceText(string macro)
    {
        macro = macro.Trim(new char[] { '[', ']' });

        switch (macro)
        {
            case "percent":
                return ((int)(percentFloat * 100)).ToString();

            case "targetmb":
                if (totalSize > 0)
                {
                    return AppUtility.GetMBIntFromFloat(totalSize).ToString() + " MB";
                }
                else
                {
                    return "... MB";
                }

            case "mb":
                return AppUtility.GetMBIntFromFloat(totalSize * percentFloat).ToString() + " MB";
            default:
                return macro;
        }
    }

    /// <summary>
    /// Toggles the bar objects and the text components together; the texts are switched with
    /// enabled rather than SetActive.
    /// </summary>
    public void SetEnableProgressObject(bool shouldEnable)
    {
        if (progressObj.Length > 0)
        {
            foreach (var item in progressObj)
            {
                if (item != null)
                {
                    item.SetActive(shouldEnable);
                }
            }
        }


        if (progressText.Length > 0)
        {
            foreach (var item in progressText)
            {
                if (item != null)
                {
                    item.enabled = shouldEnable;
                }
            }
        }
    }

    public void SetTotalSize(float _totalSize)
    {
        totalSize = _totalSize;
    }

    /// <summary>
    /// Converts the integer percent to a fraction and sets each indicator's anchorMax to it. For
    /// example, 50 gives anchorMax (0.5, 1) and the text "50%".
    /// </summary>
    public void SetProgressPercent(int progress)
    {
        percentFloat = 1f * progress / 100f;

        if (progressIndicator.Length > 0)
        {
            foreach (var item in progressIndicator)
            {
                item.anchorMax = new Vector2(percentFloat, 1f);
            }
        }


        if (progressText.Length > 0)
        {
            foreach (var item in progressText)
            {
                if (item != null)
                {
                    item.text = progress + "%";
                }
            }
        }
    }


    /// <summary>
    /// Null or empty input hides the error areas. A non-empty message shows the error, hides the
    /// rolling text areas and locks this state, so later calls, including null, cannot clear it.
    /// </summary>
    public void SetShowError(string errorStr)
    {
        if(errorShowed)
        {
            return;
        }

        bool showArea = !string.IsNullOrEmpty(errorStr);

        if (errorAreaObject.Length > 0)
        {
            foreach (var item in errorAreaObject)
            {
                item.SetActive(showArea);
            }
        }



        if (showArea)
        {
            if (rollingTextArea.Length > 0)
            {
                foreach (var item in rollingTextArea)
                {
                    if (item != null)
                    {
                        item.SetActive(false);
                    }
                }
            }



            if (errorText.Length > 0)
            {
                foreach (var item in errorText)
                {
                    item.text = errorStr;
                }
            }


            errorShowed = true;
        }
    }
}
}
