/*
 * Moves and turns an object in the XY plane from a joystick each frame; the direction is not
 * normalised, so speed grows with how far the stick is pushed.
 */
using UnityEngine;

/// <summary>
/// Test Player Script
/// </summary>
public class Player2DExample : MonoBehaviour 
{
  public Joystick joystick;
  /// <summary>
  /// Units per second, multiplied by the stick's axis values and the frame time.
  /// </summary>
  public float moveSpeed = 8f;

  /// <summary>
  /// Update is called once per frame.
  /// </summary>
  void Update()
  {
    // Calculating the horizontal and vertical movement
    Vector3 direction = Vector3.right * joystick.Horizontal + Vector3.up * joystick.Vertical;

    // Checking the input direction so that we dont rotate to zero direction
    if (direction != Vector3.zero)
    {
      // Setting the Orientation of the player towards the Direction
      transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);

      // Translating the Direction
      transform.Translate(direction * moveSpeed * Time.deltaTime, Space.World);
    }
  }
}
