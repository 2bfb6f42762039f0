/*
 * Returns null for any requested sprite name and holds no state.
 */
using UnityEngine;

public class SpriteManager {	
	public Sprite RequestSprite(string name) {
		return null;
	}
}
