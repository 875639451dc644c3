/*
 * Keeps at most one loading overlay on screen. Each Load destroys the previous LoadingPrefab
 * instance, instantiates a fresh one from Resources under the given container, initialises it, and
 * keeps it in CurrentLoading for EndLoad and HideButton.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadingHelper : Singleton<LoadingHelper>
{
    public LoadingPrefab CurrentLoading;

    /// <summary>
    /// cancelAction defaults to null and is passed to Init unchanged. The prefab must sit at
    /// Shared/Ui/LoadingPrefab inside a Resources folder.
    /// </summary>
    public LoadingPrefab Load(GameObject container, string content, TMP_FontAsset font,float opacity, Action cancelAction = null)
    {
        if (CurrentLoading != null)
        {
            Destroy(CurrentLoading.gameObject);
        }
        
        var loading = Instantiate(Resources.Load("Shared/Ui/LoadingPrefab") as GameObject, container.transform);
        CurrentLoading = loading.GetComponent<LoadingPrefab>();
        CurrentLoading.Init(content, font, opacity, cancelAction);
        
        return CurrentLoading;
    }

    public LoadingPrefab Load(GameObject container, float opacity)
    {
        if (CurrentLoading != null)
        {
            Destroy(CurrentLoading.gameObject);
        }
        
        var loading = Instantiate(Resources.Load("Shared/Ui/LoadingPrefab") as GameObject, container.transform);
        CurrentLoading = loading.GetComponent<LoadingPrefab>();
        CurrentLoading.Init(opacity);
        
        return CurrentLoading;
    }

    public void EndLoad()
    {
        // Leaves CurrentLoading pointing at the destroyed object. Unity's overloaded null check
        // then treats it as null on the next Load and here.
        if (CurrentLoading != null)
            Destroy(CurrentLoading.gameObject);
    }

    public void HideButton()
    {
        // Deactivates the whole overlay object without destroying it. CurrentLoading still refers
        // to it, so the next Load or EndLoad destroys it.
        if (CurrentLoading != null)
            CurrentLoading.gameObject.SetActive(false);
    }
}
