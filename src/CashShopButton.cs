/*
 * Groups the UI references for one cash shop entry: buttons, texts, icons, token, the buy, info
 * and purchased panels, the sale banner, and the ShopItem it shows. It has no methods, so all
 * behaviour lives in code that reads these fields.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class CashShopButton : MonoBehaviour
{
    public Button infoButton;
    public Button buyButton;
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI gemsText;
    public Text costText;
    public TextMeshProUGUI infoText;
    public Image icon;
    public GameObject token;
    public Image tokenIcon;
    public GameObject infoIconCircle;
    public GameObject infoIconInfo;
    public GameObject buyPanel;
    public GameObject infoPanel;
    public GameObject purchasedPanel;
    public GameObject unavailable;
    public GameObject saleBanner;
    public TextMeshProUGUI purchasedText;
    public ShopItem data;
}
