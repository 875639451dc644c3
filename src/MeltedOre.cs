using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The molten metal shown in a crucible of ore: it takes the shape of the mold level it is put
/// in, and drains away when it is poured.
/// </summary>
public class MeltedOre : MonoBehaviour
{
    /// <summary>
    /// One model per mold level; only the one for the mold's level is shown.
    /// </summary>
    [SerializeField] private List<GameObject> _levelModels = new List<GameObject>();
    [SerializeField] private float _pourDuration = 1f;

    public void SetMoldLevel(int level)
    {
        for (int i = 0; i < _levelModels.Count; i++)
        {
            if (_levelModels[i] != null)
            {
                _levelModels[i].SetActive(i == level);
            }
        }
    }

    public void OnPour()
    {
        StopAllCoroutines();
        StartCoroutine(PourRoutine());
    }

    /// <summary>
    /// Shrinks the metal to nothing over the pour duration, then hides it.
    /// </summary>
    IEnumerator PourRoutine()
    {
        var start = transform.localScale;
        float time = 0;
        while (time < _pourDuration)
        {
            time += Time.deltaTime;
            transform.localScale = Vector3.Lerp(start, Vector3.zero, time / _pourDuration);
            yield return null;
        }

        // The scale is restored for the next fill before the metal is hidden.
        transform.localScale = start;
        gameObject.SetActive(false);
    }
}
