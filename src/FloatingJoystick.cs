/*
 * Shows the joystick wherever a touch begins and hides it on release. The touch-down point becomes
 * the centre that later drags are measured from, with the same half-width scaling as the fixed
 * joystick. The inherited inputVector is what players read, and release sets it to zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A Floating joystick.
/// </summary>
public class FloatingJoystick : Joystick
{
  /// <summary>
  /// The screen position of the current touch-down, which OnDrag measures against.
  /// </summary>
  Vector2 joystickCenter = Vector2.zero;

  /// <summary>
  /// Start function of Unity Engine which switching off joystick initially
  /// </summary>
  void Start()
  {
    background.gameObject.SetActive(false);
  }

  /// <summary>
  /// Event trigerred when the pointer drags.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnDrag(PointerEventData eventData)
  {
    Vector2 direction = eventData.position - joystickCenter;
    inputVector = (direction.magnitude > background.sizeDelta.x / 2f) ? direction.normalized : direction / (background.sizeDelta.x / 2f);
    ClampJoystick();
    handle.anchoredPosition = (inputVector * background.sizeDelta.x / 2f) * handleLimit;
  }

  /// <summary>
  /// Event trigerred when the pointer is down.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnPointerDown(PointerEventData eventData)
  {
    background.gameObject.SetActive(true);
    // Moving the background to the touch makes its visual centre match joystickCenter.
    background.position = eventData.position;
    handle.anchoredPosition = Vector2.zero;
    joystickCenter = eventData.position;
  }

  /// <summary>
  /// Event trigerred when the pointer is up.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnPointerUp(PointerEventData eventData)
  {
    // The handle keeps its offset while hidden and is reset on the next press.
    background.gameObject.SetActive(false);

    inputVector = Vector2.zero;
  }
}
