/*
 * Edits how a player's car is listed for sale. Initizalize copies the CarStatus picture, price,
 * distance from the camera, header and details into the panel and shows it. OnPost writes the
 * edited fields back, lists the car if it is not listed yet, and refreshes TradeUI. SelectImage
 * lets a saved photo replace the car image, then re-runs Initizalize to redraw.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class VehicleDetailUI : MonoBehaviour
{
    public RawImage mainRawImage;
    
    public TMP_InputField headerText;
    
    public TMP_InputField priceText;
    
    public TMP_InputField detailsText;
    
    public TextMeshProUGUI purchasePriceText;

    public ImagesUI imagesUI;

    private CarStatus carStatus;
    
    public void Initizalize(CarStatus car)
    {
        carStatus = car;
        mainRawImage.texture = carStatus.image;
        // N0 adds group separators, so 12500 becomes 12,500$ under an English culture. A blank
        // line follows, then the camera distance in whole metres.
        purchasePriceText.text = carStatus.purchasePrice.ToString("N0") + "$" + 
            "\n\n" +
            Vector3.Distance(car.transform.position, Camera.main.transform.position).ToString("F0") + "m";
        headerText.text = carStatus.header;
        detailsText.text = carStatus.details;

        gameObject.SetActive(true);
    }

    public void OnPost()
    {
        // An empty header aborts the post: nothing is saved and the panel stays open.
        if (headerText.text.Length < 1) return;

        int.TryParse(priceText.text, out var result);

        carStatus.header = headerText.text;
        // The asking price a buyer's offer starts from; 0 when the field holds no number.
        carStatus.overridePrice = result;
        carStatus.details = detailsText.text;

        // The Contains check keeps an already listed car from going through ChangeSellStatus
        // again. Its fields above are still updated.
        if (!CarStatus.OnSellCarsByPlayer.Contains(carStatus))
        {
            carStatus.ChangeSellStatus();
        }

        TradeUI.instance.Refresh();
        
        gameObject.SetActive(false);
    }

    public void SelectImage()
    {
        if (CameraUI.savedImages.Count <= 0)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Should Take Photo First"));
            return;
        }
        
        // Replaces any earlier callback. The chosen texture is applied only while a car is set,
        // and then the panel is redrawn and reactivated.
        imagesUI.onImageClick = x =>
        {
            if (carStatus)
            {
                carStatus.image = x;
                
                Initizalize(carStatus);
            }
        };
        
        imagesUI.gameObject.SetActive(true);
    }
}
