/*
 * Window that pages through a costume's preview images one at a time with left and right buttons.
 * SetData creates one item per sprite and shows only the first. NextImage and PreviousImage move
 * displayedImageIndex by one within bounds, then refresh which buttons are enabled and focused.
 * Button states are first set one frame after enabling. OnDisable destroys the items, resets the
 * index and returns focus to the market window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CostumeInspectorWindow : UIWindow
{
    [SerializeField] private GameObject _container;
    [SerializeField] private GameObject _inspectionItem;
    [SerializeField] private DisableButton _rightButton;
    [SerializeField] private DisableButton _leftButton;
    public List<GameObject> _inspectionItems = new List<GameObject>();
    public UISelectable ExitButton;
    public int displayedImageIndex;

    /// <summary>
    /// Needs at least one sprite, because index 0 is shown at the end.
    /// </summary>
    public void SetData(List<Sprite> images)
    {
        foreach (var image in images)
        {
            var item = Instantiate(_inspectionItem, _container.transform);
            var item_image = item.GetComponent<UnityEngine.UI.Image>();
            item_image.sprite = image;
            _inspectionItems.Add(item);
        }

        _inspectionItems.ForEach(x => x.SetActive(false));
        _inspectionItems[0].SetActive(true);
    }

    private void SwitchImage(bool isRight)
    {
        _inspectionItems[displayedImageIndex].SetActive(false);
        // Shows the neighbour before the index moves; both callers bound-check first, so the index
        // stays inside the list.
        _inspectionItems[displayedImageIndex + (isRight ? 1 : -1)].SetActive(true);
        displayedImageIndex += (isRight ? 1 : -1);
    }

    public void NextImage()
    {
        if (displayedImageIndex < _inspectionItems.Count - 1)
        {
            OnClick();
            SwitchImage(true);
            SetButtonDisplays();
        }
    }

    public void PreviousImage()
    {
        if (displayedImageIndex > 0)
        {
            OnClick();
            SwitchImage(false);
            SetButtonDisplays();
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // SetButtonDisplays runs only after the current frame ends.
        StartCoroutine("InitialSetupCoroutine");
    }

    public System.Collections.IEnumerator InitialSetupCoroutine()
    {
        yield return new WaitForEndOfFrame();
        SetButtonDisplays();
    }

    public override void OnDisable()
    {
        _inspectionItems.Clear();
        // Destroys each Image-bearing child of the container, so the next SetData starts from an
        // empty list.
        _container.GetComponentsInChildren<UnityEngine.UI.Image>().ToList()
            .ForEach(x => Destroy(x.gameObject));
        displayedImageIndex = 0;

        if (Singleton<LobbyUIManager>.Instance != null)
        {
            var marketWindow = FindObjectOfType<MarketWindow>();
            if(marketWindow!=null)
            {
               
                // Points the market window's home and buy buttons back at that window as it
                // becomes current again.
                marketWindow.HomeButton.Window=marketWindow;
                marketWindow.BuyFFCButton.Window=marketWindow;
                
            }
            
            Singleton<LobbyUIManager>.Instance.CurrentWindow = GetComponentInParent<MarketWindow>();
        }
        
       
        OnWindowHidden?.Invoke(this);
    }


    /// <summary>
    /// On the first image, right is enabled only if more images exist. On the last, only left is
    /// enabled. Otherwise both are. With three images at index 2, right is off and left is on and
    /// focused.
    /// </summary>
    private void SetButtonDisplays()
    {
        if (displayedImageIndex == 0)
        {
            ActivateButton(_rightButton, _inspectionItems.Count > 1);
            ActivateButton(_leftButton, false);
            if (_inspectionItems.Count > 1)
                SelectButton(_rightButton);
        }
        else if (displayedImageIndex == _inspectionItems.Count - 1)
        {
            ActivateButton(_rightButton, false);
            ActivateButton(_leftButton, true);
            SelectButton(_leftButton);
        }
        else
        {
            ActivateButton(_rightButton, true);
            ActivateButton(_leftButton, true);
        }
    }

    private void SelectButton(UISelectable selectable)
    {
        if (Singleton<InputDeviceManager>.Instance != null)
        {
            Singleton<InputDeviceManager>.Instance.SelectNew(selectable);
        }
    }

    private void ActivateButton(UISelectable button, bool isActive)
    {
        if (button.TryGetComponent(out DisableButton dButton))
        {
            dButton.Enable(isActive);
        }
    }
}
