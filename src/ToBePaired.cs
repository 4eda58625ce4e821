/*
 * Data-only component: pairedWith is hidden from the inspector, pairGroup is editable.
 */
using UnityEngine;

public class ToBePaired : MonoBehaviour
{
    [HideInInspector] public ToBePaired pairedWith;
    public int pairGroup;
}
