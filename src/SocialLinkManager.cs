/*
 * Opens store, community and share pages through Application.OpenURL, and several of these methods
 * also report an event to AnalyticsLocal. Start registers the static instance and hides the share
 * container and the email object. toggleGameLinkWindow fades a given window in or out through its
 * SmartUI component. After the share page opens, a coroutine waits three seconds, stores an unlock
 * flag in PlayerPrefs and asks SkinManager to unlock skins.
 */
using UnityEngine;

public class SocialLinkManager : MonoBehaviour
{
    public SmartUI ShareContainer;
    public GameObject VelvavexEmail;

    public static SocialLinkManager instance;

    // Use this for initialization
    void Start()
    {
        // Start sets the singleton, so instance stays null until this object's Start has run, and
        // other scripts must not use it before then.
        instance = this;
        ShareContainer.gameObject.SetActive(false);
        VelvavexEmail.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void openHTMLIntent(string link)
    {
        Application.OpenURL(link);
    }

    /// <summary>
    /// Open to PC, and mobile Android
    /// </summary>
    public void openAndroidIntent()
    {
        bool success = false;
        Application.OpenURL("market://details?id=com.Velvavex.shipwreckedspace");
        success = true;

        if (!success) // in case they dont have the android market installed
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.Velvavex.shipwreckedspace");
        }
        AnalyticsLocal.AndroidAppIntent();
    }

    public void toggleGameLinkWindow(GameObject window)
    {
        // The window passed in must carry a SmartUI component; activeSelf decides whether this
        // call fades it out or fades it in.
        if (window.activeSelf)
        {
            // Deactivation waits for the 0.15 second fade to finish by running in the completion
            // callback, so the fade-out stays visible.
            window.GetComponent<SmartUI>().addAnimation(new fadeOut(0.15f),
                                                        () =>
                                                        {
                                                            window.SetActive(false);
                                                        });
        }
        else
        {
            // The window is activated before the fade-in is added, so the animation runs on an
            // active object.
            window.SetActive(true);
            window.GetComponent<SmartUI>().addAnimation(new fadeIn(0.15f));
        }
        // The event is sent both when the window opens and when it closes.
        AnalyticsLocal.ViewMoreGames();
    }

    public void openWizardRoyaleIntent()
    {
        bool success = false;
        Application.OpenURL("market://details?id=com.Velvavex.WarOfWizards");
        success = true;

        if (!success) // in case they dont have the android market installed
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.Velvavex.WarOfWizards");
        }
    }

    public void openWarInIntent()
    {
        bool success = false;
        Application.OpenURL("market://details?id=com.velvavexSoftware.warin");
        success = true;

        if (!success) // in case they dont have the android market installed
        {
            Application.OpenURL("http://warin.example/");
        }
        AnalyticsLocal.OpenWarinSpace();
    }

    public void openRedditIntent()
    {
        Application.OpenURL("https://www.reddit.com/r/ShipWreckedSpace/");
        AnalyticsLocal.OpenReddit();
    }

    public void openDiscordIntent()
    {
        Application.OpenURL("https://discord.gg/Eekkwj3");
        AnalyticsLocal.OpenDiscord();
    }

    public void openFacebookIntent()
    {
        bool success = false;
        Application.OpenURL("fb://page/909195372613153");
        success = true;
        if (!success)
        {
            Application.OpenURL("https://www.facebook.com/ShipWreckedSpace-909195372613153");
        }

        AnalyticsLocal.OpenFacebook();
    }

    public void facebookShareInent()
    {
        Application.OpenURL("https://www.facebook.com/sharer/sharer.php?u=https%3A//www.facebook.com/ShipWreckedSpace-909195372613153");

        // The unlock comes from delayedShare three seconds later, not when the page opens. The
        // coroutine belongs to this component, so deactivating or destroying it first stops the
        // unlock.
        StartCoroutine(delayedShare());

        AnalyticsLocal.Shared();
    }

    System.Collections.IEnumerator delayedShare()
    {
        yield return new WaitForSeconds(3f);
        PlayerPrefs.SetInt("hasUnlockedWeb", 1);
        // Saved after the flag is set, so the unlock is kept if the app is killed.
        PlayerPrefs.Save();
        SkinManager.instance.unlockSkins();
    }

    /// <summary>
    /// Unlocks skins at once, without the delay or the saved PlayerPrefs flag that delayedShare
    /// sets.
    /// </summary>
    public void unBlockskins()
    {
        SkinManager.instance.unlockSkins();
    }

    public void facebookLikeIntent()
    {
    }
}
