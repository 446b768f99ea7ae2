using UnityEngine;

public class UpdateOnResolutionChange : MonoBehaviour
{

    private int oldWidth = -1;
    private int oldHeight = -1;
    // Start is called before the first frame update
    void Start()
    {
        oldWidth = Screen.width;
        oldHeight = Screen.height;
    }

    // Update is called once per frame
    void Update()
    {
        // Compares against the last seen size, so updateSize runs once per change and not every
        // frame.
        if (oldWidth != Screen.width || oldHeight != Screen.height)
        {
            oldWidth = Screen.width;
            oldHeight = Screen.height;
            // Needs a SmartUI on this same object.
            GetComponent<SmartUI>().updateSize(true);
        }
    }
}
