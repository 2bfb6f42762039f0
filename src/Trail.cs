/*
 * Declares an empty Trail class with a parameterless constructor.
 */
using UnityEngine;

public class Trail {
	public Trail() {
	}
}
