using System.Collections;
using UnityEngine;

/// <summary>
/// Raises the kraken's Tentacles for an attack and draws them back under water after it.
/// </summary>
public class KrakenController : MonoBehaviour
{
    public float retractTime = 0.5f;
    public bool isAttacking;

    public void startAttack()
    {
        isAttacking = true;
        transform.Find("Tentacles").gameObject.SetActive(true);
    }

    public void startDespawningAttack()
    {
        isAttacking = false;
        StartCoroutine(retract());
    }

    IEnumerator retract()
    {
        yield return new WaitForSeconds(retractTime);
        // A new attack may have started while the tentacles drew back.
        if (!isAttacking)
            transform.Find("Tentacles").gameObject.SetActive(false);
    }
}
