/*
 * Zooms and pans the object it sits on. A two-finger pinch, or the scroll wheel while the pointer
 * is over the object, changes its uniform scale, and a left-button drag moves it once that scale
 * is above 1. zoom is the only place the scale and factor change; above 1 it hides object1 to
 * object3 and scrol and disables the ScrollRect on object4, and at 1 or below it shows and enables
 * them again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapZoomController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public float zoomOutMin = 1;
    public float zoomOutMax = 8;
    public GameObject object1;
    public GameObject object2;
    public GameObject object3;
    public GameObject object4;
    public GameObject scrol;
    /// <summary>
    /// Holds the last clamped scale; starting at 1 keeps dragging disabled until a zoom raises it.
    /// </summary>
    float factor = 1;
    private Vector3 touchStart;
    private float over = 0.0f;

    void Start()
    {

    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            touchStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            float prevmagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float currentmagnitude = (touchZero.position - touchOne.position).magnitude;

            // A positive difference zooms in: fingers moving 50 pixels further apart add 0.5 to
            // the scale.
            float difference = currentmagnitude - prevmagnitude;
            zoom((difference) * 0.01f);
        }
        else if (Input.GetMouseButton(0) && factor > 1.0f)
        {
            Vector3 direction = touchStart - Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // Moves by eight times the world-space drag offset since the last frame, then takes the
            // pointer as the new start.
            transform.position -= direction * 8;
            touchStart = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        // over is set only by the pointer enter and exit handlers, so the wheel zooms only while
        // the pointer is over this element.
        if (over == 1.0f)
        {
            zoom(Input.GetAxis("Mouse ScrollWheel"));
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        over = 1.0f;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        over = 0.0f;
    }
    void OnMouseOver()
    {

    }
    void zoom(float increment)
    {
        // Starts from the current x scale, not from factor: at 7.8 an increment of 0.5 clamps to
        // zoomOutMax, 8.
        factor = Mathf.Clamp(transform.localScale.x + increment, zoomOutMin, zoomOutMax);
        ScrollRect view = object4.GetComponent<ScrollRect>();
        if (factor > 1.0f) {
            object1.SetActive(false);
            object2.SetActive(false);
            object3.SetActive(false);
            view.enabled =false;
            scrol.SetActive(false);
        }

        if (factor <= 1.0f)
        {
            object1.SetActive(true);
            object2.SetActive(true);
            object3.SetActive(true);
            view.enabled = true;
            scrol.SetActive(true);
        }
        // The z scale stays 1, so only x and y are scaled.
        transform.localScale = new Vector3(factor, factor, 1);


    }

}
