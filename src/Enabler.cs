/*
 * Switches on every GameObject in one inspector-configured group, picked by index; nothing here
 * deactivates them.
 */
using System;
using UnityEngine;

public class Enabler : MonoBehaviour
{
    [Serializable]
    public struct Group {
        public GameObject[] objs;
    }
    [SerializeField] private Group[] _groups;

    public void Enable(int group) {
        foreach(var obj in _groups[group].objs) {
            obj.SetActive(true);
        }
    }
}
