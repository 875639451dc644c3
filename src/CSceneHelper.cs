/*
 * On start, caps the frame rate at 30, keeps running when unfocused, switches to fullscreen 1920
 * by 1080 and loads GameScene asynchronously.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CSceneHelper : Singleton<CSceneHelper>
{
    void Start()
    {
        Application.targetFrameRate = 30;
        Application.runInBackground = true;
        Screen.SetResolution(1920, 1080, true);

        Load("GameScene");
    }

    public void Load(string scene, Action<float> loadProgress = null)
    {
        StartCoroutine(LoadScene(scene, loadProgress));
    }

    IEnumerator LoadScene(string scene, Action<float> loadProgress)
    {
        AsyncOperation load = SceneManager.LoadSceneAsync(scene);
        // Progress is reported on each frame of the loop.
        while (!load.isDone)
        {
            // Unity reports progress from 0 to 1, so 0.5 is passed as 50; there is no call once
            // loading is done.
            loadProgress?.Invoke(load.progress * 100);
            yield return null;
        }
        
    }
}
