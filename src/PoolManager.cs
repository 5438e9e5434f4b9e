/*
 * Keeps reusable instances of one prefab under a parent transform, created inactive up front and
 * handed out while they are inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager {

    private List<GameObject> m_objects;
    private GameObject m_prefab;
    private bool m_allowGrowth;
    private GameInstantiator m_inst;
    private Transform m_parent;

    public PoolManager(GameObject prefab, int amount, GameInstantiator inst, Transform parent, bool allowGrowth = true) {
        m_objects = new List<GameObject>();
        m_prefab = prefab;
        m_allowGrowth = allowGrowth;
        m_inst = inst;
        m_parent = parent;

        for(int i = 0; i < amount; ++i) {
            GameObject obj = m_inst.Instantiate(prefab);
            obj.transform.SetParent(m_parent, false);
            obj.SetActive(false);
            m_objects.Add(obj);
        }
    }

    /// <summary>
    /// The caller must activate the returned object, or the same one comes back on the next call.
    /// activeInHierarchy also reflects the parent's state. Without growth, a fully active pool
    /// gives null.
    /// </summary>
    public GameObject GetPooledObject() {

        for (int i = 0; i < m_objects.Count; ++i) {
            if(!m_objects[i].activeInHierarchy) {
                return m_objects[i];
            }
        }

        if(m_allowGrowth) {
            GameObject obj = m_inst.Instantiate(m_prefab);
            obj.transform.SetParent(m_parent, false);
            obj.SetActive(false);
            m_objects.Add(obj);
            return obj;
        }

        return null;
    }
}
