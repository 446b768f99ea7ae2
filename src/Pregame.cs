using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu shown before the player enters the game: a name field and the play button.
/// </summary>
public class Pregame : MonoBehaviour
{
    public InputField nameField;

    public static Pregame instance;

    void Awake()
    {
        instance = this;
    }

    public void visibilityToggle(bool visible)
    {
        gameObject.SetActive(visible);
    }

    /// <summary>
    /// The play button -> hook to Button Click. The tutorial may show first.
    /// </summary>
    public void onPlayClick()
    {
        TutorialManager.instance.showTutorial(() => Networking.enterGame(nameField.text));
    }
}
