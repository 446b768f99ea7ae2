using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows charge on a radial fill and shows the fire text once fully charged.
/// </summary>
public class MobileFireButton : MonoBehaviour
{
    [SerializeField]
    private Image radial;

    [SerializeField]
    private Image ButtonImage;

    [SerializeField]
    private Text fireText;

    public static MobileFireButton instance;

    private float lastPerfectSpot;

    public float minAngle = 123f;
    public float maxAngle = 33.5f;

    public float perfectSpotPercentage = 0.7f; // percentage of total arc to get to the perfect spot

    public float perfectSpotRangePercentage = 0.1f; // out of the total arc, get the range of tiles that is the perfect spot for

    public bool clockwise = true;
    // Start is called before the first frame update
    void Start()
    {
        instance = this;
        // The fire text stays hidden until a full charge.
        fireText.gameObject.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {
         
    }

    /// <summary>
    /// The player presses the button -> hook to Button Click
    /// </summary>
    public void onPress()
    {
        PlayerController.instance.onMobileFireDown();
    }

    /// <summary>
    /// rotates the fire ui radial bar, the percentage is the factor
    /// </summary>
    /// <param name="percentage"></param>
    public void updateRotation( float percentage )
    {
        // fillAmount = 1 - percentage: 0 gives a full ring, 0.25 gives 0.75, and 1 gives an empty
        // ring.
        radial.fillAmount = 1 - percentage;

        // At 1 or above the button is white and the text shows. Below that it is grey and the text
        // is hidden.
        if (percentage >= 1)
        {
            ButtonImage.color = Color.white;
            fireText.gameObject.SetActive(true);
        }
        else
        {
            ButtonImage.color = Color.grey;
            fireText.gameObject.SetActive(false);
        }

    }

}
