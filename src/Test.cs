/*
 * Each frame, even in the editor, tints the sprite grey from value with full alpha.
 */
using UnityEngine;


[ExecuteInEditMode]
public class Test : MonoBehaviour
{
	public float value;

	void Awake()
	{
	}

	void OnLevelWasLoaded( int level )
	{
	}

	void Update()
	{
		SpriteRenderer rend = GetComponent<SpriteRenderer>();
		rend.color = new Color( value, value , value);
	}
}
