// The game's object pool: a prefab keeps inactive copies under a hidden root; Spawn takes one out, Recycle puts it back.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
    static Transform root;
    static readonly Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

    // Made on first use, and again (with the pools emptied) once the old root has been destroyed.
    static Transform Root
    {
        get
        {
            if (root == null)
            {
                pooled.Clear();
                spawned.Clear();
                var go = new GameObject("ObjectPool");
                go.SetActive(false);
                root = go.transform;
            }
            return root;
        }
    }

    static List<GameObject> Pool(GameObject prefab)
    {
        var r = Root;
        List<GameObject> list;
        if (!pooled.TryGetValue(prefab, out list))
            pooled[prefab] = list = new List<GameObject>();
        return list;
    }

    static GameObject Copy(GameObject prefab)
    {
        var obj = Object.Instantiate(prefab, Root, false);
        obj.SetActive(false);
        return obj;
    }

    public static void CreatePool(this GameObject prefab, int count)
    {
        var list = Pool(prefab);
        while (list.Count < count)
            list.Add(Copy(prefab));
    }

    public static void CreatePool<T>(this T prefab, int count) where T : Component
    {
        prefab.gameObject.CreatePool(count);
    }

    // The copy gets the prefab's local position, rotation and scale under parent, as Instantiate gives.
    public static GameObject Spawn(this GameObject prefab, Transform parent = null)
    {
        var list = Pool(prefab);
        GameObject obj = null;
        while (obj == null && list.Count > 0)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        if (obj == null)
            obj = Copy(prefab);
        spawned[obj] = prefab;
        var t = obj.transform;
        t.SetParent(parent, false);
        t.localPosition = prefab.transform.localPosition;
        t.localRotation = prefab.transform.localRotation;
        t.localScale = prefab.transform.localScale;
        obj.SetActive(true);
        return obj;
    }

    public static T Spawn<T>(this T prefab, Transform parent = null) where T : Component
    {
        return prefab.gameObject.Spawn(parent).GetComponent<T>();
    }

    // An object that no pool spawned is destroyed; one already back in its pool is left alone.
    public static void Recycle(this GameObject obj)
    {
        var r = Root;
        GameObject prefab;
        if (obj == null || obj.transform.parent == r)
            return;
        if (!spawned.TryGetValue(obj, out prefab))
        {
            Object.Destroy(obj);
            return;
        }
        spawned.Remove(obj);
        obj.SetActive(false);
        obj.transform.SetParent(r, false);
        Pool(prefab).Add(obj);
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        if (obj != null)
            obj.gameObject.Recycle();
    }

    public static void RecycleAll(this GameObject prefab)
    {
        var r = Root;
        foreach (var pair in new List<KeyValuePair<GameObject, GameObject>>(spawned))
        {
            if (pair.Value != prefab)
                continue;
            if (pair.Key == null)
                spawned.Remove(pair.Key);
            else
                pair.Key.Recycle();
        }
    }

    public static void RecycleAll<T>(this T prefab) where T : Component
    {
        prefab.gameObject.RecycleAll();
    }
}
