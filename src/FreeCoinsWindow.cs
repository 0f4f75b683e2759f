/*
 * Shows a reward panel with two rewarded-video offers, coins and tickets, each gated by a cooldown
 * string read from ProgressManager.offers. ShowWin saves the current game stage, switches to the
 * FreeCoins stage and wires the button listeners. For each offer it either shows the button or
 * starts a once-per-second coroutine that refreshes the countdown until it reads "00:00:00". A
 * successful video grants the reward through the ad callbacks and restarts the matching countdown.
 * Listeners added by ShowWin stay until pressClose removes them all and restores the saved stage.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SmartLocalization;

public class FreeCoinsWindow : MonoBehaviour
{
    private static FreeCoinsWindow _instance = null;
    /// <summary>
    /// Lazily resolves the window, first from an existing one in the scene, otherwise by
    /// instantiating the Free_coinsTickets_window resource; only that instantiated copy is marked
    /// to survive scene loads.
    /// </summary>
    public static FreeCoinsWindow instance { get 
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FreeCoinsWindow>();
                if (_instance == null)
                {
                    _instance = ((GameObject)Instantiate(Resources.Load("Free_coinsTickets_window"))).GetComponent<FreeCoinsWindow>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
            return _instance;
        }
    }


    public Button But;
    public Button Close;
    public Text text;
    public Text TimerForEnd;
    public GameObject NextInObj;
    public GameObject CoinObj;

    [Header("Tix")]
    public Button TixBut;
    public GameObject TixNextIn;
    public Text TixTimerForEnd;
    public Text TixNumText;
    public int TixNum = 2;

    public int Num = 20;
    /// <summary>
    /// Coin reward computed on each ShowWin; pressClose resets it to zero.
    /// </summary>
    private int money = 0;

    [Header("Part")]
    public GameObject Content;
    /// <summary>
    /// Stage that was active before ShowWin, restored by pressClose.
    /// </summary>
    private GameManager.GameStage prev;
    /// <summary>
    /// Handles of the running countdown coroutines, kept so that a restart can stop the old one
    /// first and two coroutines never write the same label.
    /// </summary>
    IEnumerator iiTimerVideoTix;
    IEnumerator iiTimerVideo;
    public void ShowWin()
    {
        prev = GameManager.instance.CurrentStage;
        GameManager.instance.OnStateChange(GameManager.GameStage.FreeCoins);
        Content.SetActive(true);
        // The reward grows with player level, e.g. Num 20 at level 5 gives 100 + 100 = 200 coins.
        money = (100 + Num * ProgressManager.game.level);
        text.text = "+ " + money.ToString();

        But.onClick.AddListener(pressBut);
        Close.onClick.AddListener(pressClose);

        TimerForEnd.text = ProgressManager.offers.GetTimeToVideo();
        if(iiTimerVideo != null)
        {
            StopCoroutine(iiTimerVideo);
        }
        // Only the exact string "00:00:00" counts as the cooldown having run out; any other text
        // means the player is still waiting.
        if(TimerForEnd.text == "00:00:00")
        {
            openCloseButForVideo(true);
        }
        else
        {            
            openCloseButForVideo(false);
            iiTimerVideo = iTimerVideo();
            StartCoroutine(iiTimerVideo);
        }

        TixBut.onClick.AddListener(ShowVideoForTix);
        TixNumText.text = "+" + TixNum.ToString();
        TixTimerForEnd.text = ProgressManager.offers.GetTimeToVideoTix();

        if(iiTimerVideoTix != null)
        {
            StopCoroutine(iiTimerVideoTix);
        }

        if(TixTimerForEnd.text == "00:00:00")
        {
            openCloseButForVideoTix(true);
        }
        else
        {            
            openCloseButForVideoTix(false);
            iiTimerVideoTix = iTimerVideoTix();
            StartCoroutine(iiTimerVideoTix);
        }
    }

    /// <summary>
    /// Every second of unscaled time, so it still ticks while Time.timeScale is zero, it re-reads
    /// the tix cooldown text and ends once that reaches "00:00:00", revealing the button.
    /// </summary>
    IEnumerator iTimerVideoTix()
    {
        var end = false;
        while(!end)
        {
            var dt = 1f;
            while(dt>0)
            {
                dt -= Time.unscaledDeltaTime;
                yield return null;
            }
            TixTimerForEnd.text = ProgressManager.offers.GetTimeToVideoTix();
            if(TixTimerForEnd.text == "00:00:00")
            {
                end = true;
                openCloseButForVideoTix(true);
                Debug.Log("END!!");
            }
        }
    }
    private void openCloseButForVideoTix(bool visible = true)
    {
        TixTimerForEnd.gameObject.SetActive(!visible);
        TixNextIn.SetActive(!visible);
        // The tix button is shown or hidden through its parent object rather than itself.
        TixBut.transform.parent.gameObject.SetActive(visible);                             
    }

    /// <summary>
    /// Same loop as iTimerVideoTix, applied to the coin cooldown label and button.
    /// </summary>
    IEnumerator iTimerVideo()
    {
        var end = false;
        while(!end)
        {
            var dt = 1f;
            while(dt>0)
            {
                dt -= Time.unscaledDeltaTime;
                yield return null;
            }
            TimerForEnd.text = ProgressManager.offers.GetTimeToVideo();
            if(TimerForEnd.text == "00:00:00")
            {
                end = true;
                openCloseButForVideo(true);
                Debug.Log("END!!");
            }
        }
    }

    private void openCloseButForVideo(bool visible = true)
    {
        But.gameObject.SetActive(visible);
        TimerForEnd.gameObject.SetActive(!visible);
        NextInObj.SetActive(!visible);       
    }

    private void ShowVideoForTix()
    {
        AdvertWrapper.instance.ShowSpilVideo(true, "ShopTix", OnVideoFinishedShopTix, OnNoNewVideoTix);
    }
    private void OnVideoFinishedShopTix(bool success)
    {
        if (success)
        {
            Audio.PlayAction(Audio.Action.OnCoinsPurchase);                   
            // Every successful tix video grants TixNum tickets and starts a new cooldown from the
            // current UTC time.
            ProgressManager.game.Tickets += TixNum;
            AnalyticsManager.LogEvent(AnalyticsEvent.Category.video, AnalyticsEvent.Action.tixFreeCoins, string.Empty);

            ProgressManager.offers.LastVideoGetedTix = DateTime.UtcNow;
            TixTimerForEnd.text = ProgressManager.offers.GetTimeToVideoTix();
            if(iiTimerVideoTix != null)
            {
                StopCoroutine(iiTimerVideoTix);
            }
            iiTimerVideoTix = iTimerVideoTix();
            StartCoroutine(iiTimerVideoTix);
            openCloseButForVideoTix(false);
        }
    }
    private void OnNoNewVideoTix()
    {
        AnalyticsManager.LogEvent(AnalyticsEvent.Category.no_video, AnalyticsEvent.Action.tixFreeCoins, string.Empty);          
    }


    private void pressBut()
    {
        AdvertWrapper.instance.ShowSpilVideo(true, "Coins", OnVideoFinished, OnNoNewVideo);
    }
    private void OnVideoFinished(bool success)
    {
        if (success)
        {
            Audio.PlayAction(Audio.Action.OnCoinsPurchase);                   
            // Currency must be credited before pressClose below, since pressClose zeroes money.
            ProgressManager.game.currency += money;
            SpilWrapper.WalletUpdate(ProgressManager.game.currency, money, "Video Reward", 0, 0);
            pressClose();
            AnalyticsManager.LogEvent(AnalyticsEvent.Category.video, AnalyticsEvent.Action.free_coins, string.Empty);

            // Coin videos only count up; the cooldown starts and the counter resets once the count
            // reaches LineVideo, e.g. with LineVideo 3 the third successful video triggers the
            // wait.
            ProgressManager.offers.VideoCoinsLine++;
            if(ProgressManager.offers.VideoCoinsLine >= ExtensionMethods.GameConstants.LineVideo)
            {
                ProgressManager.offers.LastVideoGeted = DateTime.UtcNow;
                ProgressManager.offers.VideoCoinsLine = 0;
                TimerForEnd.text = ProgressManager.offers.GetTimeToVideo();
                if (iiTimerVideo != null)
                {
                    StopCoroutine(iiTimerVideo);
                }

                iiTimerVideo = iTimerVideo();
                StartCoroutine(iiTimerVideo);
                openCloseButForVideo(false);
            }

        }
    }
    private void OnNoNewVideo()
    {
        AnalyticsManager.LogEvent(AnalyticsEvent.Category.no_video, AnalyticsEvent.Action.free_coins, string.Empty);
    }

    /// <summary>
    /// Also called after a successful coin video. Clears every listener on the three buttons and
    /// returns GameManager to the stage saved in ShowWin; running countdown coroutines are not
    /// stopped here.
    /// </summary>
    public void pressClose()
    {
        money = 0;
        Content.SetActive(false);
        But.onClick.RemoveAllListeners();
        Close.onClick.RemoveAllListeners();
        TixBut.onClick.RemoveAllListeners();
        GameManager.instance.OnStateChange(prev);
    }
}
