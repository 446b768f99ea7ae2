/*
 * Reuses prefab instances. GetInstance takes an inactive instance already made for that prefab, or
 * instantiates a new one and records it. Destroy only deactivates recorded instances, so a later
 * GetInstance can hand them out again, and destroys any other object. Both collections are static,
 * and nothing shown here removes entries from them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools prefab instances: a returned instance is deactivated and handed out again for the same
/// prefab, so entities that come and go each frame are not rebuilt.
/// </summary>
public static class GamePrefabBatcher
{
    private static Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
    private static HashSet<GameObject> pooled = new HashSet<GameObject>();

    public static GameObject GetInstance(GameObject prefab, Transform parent)
    {
        return GetInstance(prefab, parent, null);
    }

    public static GameObject GetInstance(GameObject prefab, Transform parent, Vector3 position)
    {
        return GetInstance(prefab, parent, (Vector3?)position);
    }

    private static GameObject GetInstance(GameObject prefab, Transform parent, Vector3? position)
    {
        List<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new List<GameObject>();
            pools.Add(prefab, pool);
        }
        // Unity objects that have been destroyed compare equal to null, so this check skips them
        // even though they stay in the list.
        GameObject go = pool.Find(g => g != null && !g.activeSelf);
        if (go == null)
        {
            go = Object.Instantiate(prefab);
            pool.Add(go);
            pooled.Add(go);
        }
        go.transform.SetParent(parent);
        // Without a position, a reused instance stays where it last was, because SetParent keeps
        // the world position by default.
        if (position.HasValue)
            go.transform.position = position.Value;
        go.SetActive(true);
        return go;
    }

    public static void Destroy(GameObject go)
    {
        if (pooled.Contains(go))
            go.SetActive(false);
        else
            Object.Destroy(go);
    }
}
