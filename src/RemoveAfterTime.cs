/*
 * After killTime seconds from Start, passes the GameObject to GamePrefabBatcher.Destroy, then
 * destroys this component.
 */
using System.Collections;
using UnityEngine;

public class RemoveAfterTime : MonoBehaviour
{
	public float killTime;

	private IEnumerator KillInTime()
	{
		// WaitForSeconds counts scaled time, so a timeScale of zero holds off removal.
		yield return new WaitForSeconds(killTime);
		GamePrefabBatcher.Destroy(base.gameObject);
		Object.Destroy(this);
	}

	private void Start()
	{
		StartCoroutine(KillInTime());
	}
}
