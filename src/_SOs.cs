/*
 * Serializable data structs: a level-string character with its tile prefabs and floor flag, and a
 * scene name with a maximum size.
 */
using UnityEngine;

[System.Serializable]
public struct TileDef {
	public char levelStrChar;
	public GameObject[] tilePrefabs;
	public bool needsFloor;
}

[System.Serializable]
public struct SceneAndSize {
	public string sceneName;
	public int maxSize;
}
