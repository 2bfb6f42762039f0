/*
 * Turns touches on a joystick whose background stays in place into an input vector of length at
 * most one. The vector is measured from the background's screen position, captured once in Start.
 * Press and drag use the same calculation, and release zeroes the input and recentres the handle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A Fixed Joystick
/// </summary>
public class FixedJoystick : Joystick
{
  /// <summary>
  /// Cached in Start, so later moves of the background do not change where drags are measured from.
  /// </summary>
  private Vector2 joystickPosition = Vector2.zero;
  private Camera cam = new Camera();

  /// <summary>
  /// Unity Engine OnStart Callback for FixedJoystick
  /// </summary> 
  void Start()
  {
    joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
  }

  /// <summary>
  /// Event trigerred when the pointer drags.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnDrag(PointerEventData eventData)
  {
    Vector2 direction = eventData.position - joystickPosition;

    // The radius is half the background width: with width 200, a touch 50 px to the right gives
    // (0.5, 0), and one 150 px to the right is normalised to (1, 0).
    inputVector = (direction.magnitude > background.sizeDelta.x / 2f) ? direction.normalized : direction / (background.sizeDelta.x / 2f);
    ClampJoystick();

    // handleLimit scales how far the handle moves within that radius.
    handle.anchoredPosition = (inputVector * background.sizeDelta.x / 2f) * handleLimit;
  }

  /// <summary>
  /// Event trigerred when the pointer is down.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnPointerDown(PointerEventData eventData)
  {
    OnDrag(eventData);
  }
  
  /// <summary>
  /// Event trigerred when the pointer is up.
  /// </summary>
  /// <param name="eventData">Pointer or Touch event data</param>
  public override void OnPointerUp(PointerEventData eventData)
  {
    inputVector = Vector2.zero;
    handle.anchoredPosition = Vector2.zero;
  }
}
