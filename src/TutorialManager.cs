/*
 * Shows a one-time tutorial panel and then runs a caller's continuation. showTutorial stores the
 * callback. While the "Tutorial" PlayerPrefs key is 0, it shows the panel in its mobile view and
 * returns true; otherwise it calls back at once and returns false. onTutorialClick records
 * completion, hides the panel and runs the stored callback.
 */
using System;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    [SerializeField]
    private GameObject Parent, Mobile, PC;

    private Action callback;

    public static TutorialManager instance; // singleton
    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        Parent.SetActive(false);
    }

    public bool showTutorial( Action callback )
    {
        this.callback = callback;

        if (PlayerPrefs.GetInt("Tutorial", 0) == 0)
        {
            Parent.SetActive(true);

            Mobile.SetActive(true);
            PC.SetActive(false);

            return true;
        }
        else
        {
            // skip the tutorial atrtup
            callback();
            return false;
        }

    }

    public void onTutorialClick()
    {
        PlayerPrefs.SetInt("Tutorial", 1);
        Parent.SetActive(false);
        if (callback != null)
        {
            callback();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
