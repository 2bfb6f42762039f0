/*
 * The base of the fixed and floating joysticks: it receives the pointer events and keeps the input
 * vector that players read through Horizontal and Vertical.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
  /// <summary>
  /// How far the handle may move, as a share of the background's radius.
  /// </summary>
  public float handleLimit = 1f;
  protected Vector2 inputVector = Vector2.zero;
  public RectTransform background;
  public RectTransform handle;

  public float Horizontal { get { return inputVector.x; } }
  public float Vertical { get { return inputVector.y; } }

  public virtual void OnDrag(PointerEventData eventData) { }
  public virtual void OnPointerDown(PointerEventData eventData) { }
  public virtual void OnPointerUp(PointerEventData eventData) { }

  /// <summary>
  /// Keeps the input inside the unit circle.
  /// </summary>
  protected void ClampJoystick()
  {
    if (inputVector.magnitude > 1) inputVector = inputVector.normalized;
  }
}
