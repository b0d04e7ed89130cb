/*
 * Lets the player drag this object with the mouse and drop it on an Area. OnMouseDown stores where
 * the drag began, OnMouseDrag follows the cursor, and OnMouseUp hands the object to the Area under
 * it or sends it back to the stored spot.
 */
using UnityEngine;

public class Asset : MonoBehaviour
{
    private Collider2D col;
    private Vector3 startdragpos;

    void Start()
    {
        col = GetComponent<Collider2D>();
    }
    private void OnMouseDown()
    {
        startdragpos = transform.position;
        transform.position = GetMousePositionInWorldSpace();
    }

    public void OnMouseDrag()
    {
        transform.position = GetMousePositionInWorldSpace();
    }

    private void OnMouseUp()
    {
        // The object's own collider is off during the point test so that OverlapPoint finds what
        // lies underneath it, not the dragged object itself.
        col.enabled = false;
        Collider2D coll = Physics2D.OverlapPoint(transform.position);
        col.enabled = true;
        if(coll != null && coll.TryGetComponent<Area>(out Area area))
        {
            area.OnCardDrop(this);
        }
        else
        {
            transform.position = startdragpos;
        }
    }

    public Vector3 GetMousePositionInWorldSpace()
    {
        // z is set to 0 so the object stays on the 2D plane instead of taking the camera's depth.
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition); mousePosition.z = 0;
        return mousePosition;
    }

}
