/*
 * Store entry for a costume: SetItem fills the title and whole-number price from a GameProduct,
 * marks owned products, and loads the icon plus a folder of inspection images by image key.
 * OnBuyClick sends a purchase request carrying the product ID through WebApi.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class CostumeItem : UIItem
{
    [SerializeField] public TextMeshProUGUI NameText;
    [SerializeField] private TextMeshProUGUI PriceText;
    [SerializeField]  private Image ItemImage;
    [SerializeField]  public Image GemImage;
    [SerializeField] private Image _gradient;
    [SerializeField] private Button _button;
    public Button InspectButton;
    private GameProduct _data;
    private bool _isOwned;
    public List<Sprite> _inspectImages;
    private LocalizationContainer _container;
    
    private int[] _textTransparency = new int[] {255, 237};

    public override void SetItem(GameProduct data,string currency)
    {
        _data = data;
        _container = GetComponentInChildren<LocalizationContainer>();
        
        NameText.text = data.TITLE;
        PriceText.text=  System.Convert.ToInt32(data.PRICE).ToString();
        var buyButton = GetComponentInChildren<Button>();
      
        // BOUGHT equal to 1 means owned: both labels read OWNED and the gem icon is hidden.
        if (data.BOUGHT == 1)
        {
            _isOwned = true;
            PriceText.text = "OWNED";
            buyButton.interactable = false;
            
            buyButton.GetComponentInChildren<TextMeshProUGUI>().text = "OWNED";
            GemImage.gameObject.SetActive(false);
        }

        buyButton.interactable = false;

        SetImage();
    }

    /// <summary>
    /// The fixed en-US culture keeps upper-casing of image keys independent of the device culture,
    /// such as the Turkish dotted i.
    /// </summary>
    CultureInfo culture= new CultureInfo("en-US");

    private void SetImage()
    {
        // Example: key " cape " becomes CAPE, loading 2D/Icons/CostumeIcons/CAPE and every sprite
        // under CAPE_IMAGES/.
        var name =_data.IMAGE_KEY.ToUpper(culture).Trim();
        
        var path = "2D/Icons/CostumeIcons/" + name;
       
        ItemImage.sprite = Resources.Load<Sprite>(path);
        var folder_path = path + "_IMAGES/";
        _inspectImages = Resources.LoadAll<Sprite>(folder_path).ToList();
      
        SetTransparent(_isOwned);
    }

    private void SetText(string str)
    {
    }

    public void SetTranslation(TextMeshProUGUI textItem, int key)
    {
        var translationKey = "key_" + key;

        var (str, font) = Singleton<LocalizationHelper>.Instance.GetTranslation(translationKey, FontType.Default);
        if (!string.IsNullOrEmpty(str))
        {
            textItem.SetTextContent(font, str);
        }
    }


    private void SetTransparent(bool isOwned)
    {

    }

    /// <summary>
    /// Sends the product ID under PRODUCT_ID; this method changes no local state.
    /// </summary>
    public void OnBuyClick()
    {
        var data = new Dictionary<string, object>();
        data.Add("PRODUCT_ID", _data.ID);
        Singleton<WebApi>.Instance.Send(Request.Create(ActionTypes.PurchaseProduct, data, false));
    }
}
