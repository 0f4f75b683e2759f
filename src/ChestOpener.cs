using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a loot box: plays its animation, grants and shows the reward (doubled with the bonus),
/// and offers the discount when asked; closing it gives the chests screen back.
/// </summary>
public class ChestOpener : MonoBehaviour
{
    public Text Coins;
    public Text Tickets;
    public GameObject Discount;
    public Button Close;

    private Animation anim;

    void Awake()
    {
        Close.onClick.AddListener(Hide);
    }

    public void Show(ChestsManager.ChestType type, ChestsInfoScript.ChestResult result, bool haveBonus, bool offerDiscount, Animation animation)
    {
        int coins = haveBonus ? result.coins * 2 : result.coins;
        int tickets = haveBonus ? result.tickets * 2 : result.tickets;
        ProgressManager.game.currency += coins;
        ProgressManager.game.Tickets += tickets;
        if (offerDiscount)
        {
            ProgressManager.game.isDiscount = true;
            ProgressManager.game.canDiscount = false;
        }

        gameObject.SetActive(true);
        Coins.text = "+" + coins;
        Tickets.text = "+" + tickets;
        Discount.SetActive(offerDiscount);
        anim = animation;
        if (anim != null)
            anim.Play("Open");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        if (anim != null)
            anim.Play("Close");
        var view = FindObjectOfType<ChestView>();
        if (view != null)
            view.OnOpened();
    }
}
