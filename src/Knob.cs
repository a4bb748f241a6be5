/*
 * Turns a vertical drag on a dial into a rotation and shows the matching digit, 0 to 9, on a text
 * mesh. A single-finger press within 80 units of the dial's center starts a drag. Each frame then
 * rotates the dial from the angle captured at the press. Release ends the drag only after that
 * frame's rotation and digit update.
 */
using UnityEngine;

public class Knob : MonoBehaviour
{
	public int num; 
	
	public Camera cam;
	public Transform knob;
	public tk2dTextMesh text;
	private bool dragging = false;
	private Vector3 startDragPos;
    private Quaternion startDragRot;
	

	void Start()
	{
		num = 5;
		knob.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
		Adjust();
	}
	
	void Update()
	{
        Vector3 point = cam.ScreenToWorldPoint(Input.mousePosition);
        Vector3 localPoint = transform.InverseTransformPoint(point);

        localPoint.z = 0.0f;

        // dragging
        if(!dragging && Input.GetMouseButtonDown(0) && Input.touchCount < 2 && localPoint.magnitude < 80.0f)
        {
            startDragRot = knob.localRotation;
            startDragPos = localPoint;
            dragging = true;
        }


        if (dragging)
        {
            Vector3 dif = localPoint - startDragPos;


            // A 300-unit vertical drag turns the dial 180 degrees, and presses left of center
            // reverse the direction.
            float deg = ((180.0f * dif.y) / 300.0f);

            if (startDragPos.x < 0)
            {
                deg = -deg;
            }

            float rot = startDragRot.eulerAngles.z + deg;

            while(rot < 0)
            {
                rot += 360.0f;
            }
            
            knob.localRotation = Quaternion.Euler(0.0f, 0.0f, rot);
            if(Input.GetMouseButtonUp(0))
            {
                dragging = false;
            }

            // The angle maps inversely onto 0..9: 90 degrees gives pos 0.75 and num 7, while 0
            // degrees gives pos 1 and num 9.
            float pos = 1.0f - ((rot % 360.0f) / 360.0f);

            num = Mathf.RoundToInt(pos * 9.0f);
			Adjust();
        }
	}
	
	
	void Adjust()
	{
		if(num < 10)
		{
			text.text = num.ToString();
		}
		else
		{
			text.text = string.Empty;
		}
	}
}
