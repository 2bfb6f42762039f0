/*
 * Moves and turns an object across the XZ plane from a joystick, mapping the stick's vertical axis
 * to world forward; movement is in world space, so the new facing does not change the path.
 */
using UnityEngine;

/// <summary>
/// Test Player Script
/// </summary>
public class Player3DExample : MonoBehaviour
{
  public Joystick joystick;
  /// <summary>
  /// Multiplied by the axis values and Time.deltaTime, so movement does not depend on frame rate.
  /// </summary>
  public float moveSpeed = 8f;

  /// <summary>
  /// Update is called once per frame.
  /// </summary>
  void Update()
  {
    // Calculating the horizontal and vertical movement
    Vector3 direction = Vector3.right * joystick.Horizontal + Vector3.forward * joystick.Vertical;

    // Checking the input direction so that we dont rotate to zero direction
    if (direction != Vector3.zero)
    {
      // Setting the Orientation of the player towards the Direction
      transform.rotation = Quaternion.LookRotation(direction);

      // Translating the Direction
      transform.Translate(direction * moveSpeed * Time.deltaTime, Space.World);
    }
  }
}
