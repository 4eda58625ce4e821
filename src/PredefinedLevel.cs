/*
 * Asset holding one level string and a link to the next level, forming a chain that ends at null.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PredefinedLevel", menuName = "Game/PredefinedLevel")]
public class PredefinedLevel : ScriptableObject
{
	[TextArea(3, 100)]
	public string levelStr;
	public PredefinedLevel nextLevel = null;
}
