/*
 * Moves this object under FutureParent when Unity calls Start, rather than at load.
 */
using System;
using UnityEngine;
using Object = System.Object;

public class MoveAfterStart : MonoBehaviour
{
    public GameObject FutureParent;

    // Use this for initialization
    private void Start()
    {
        transform.SetParent(FutureParent.transform);
    }
}
