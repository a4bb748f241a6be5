/*
 * Wraps the object sideways: moving right past local x 1600 it shifts back 1700, moving left past
 * -100 it shifts forward 1700, and any Rigidbody speed is capped at 2500.
 */
using UnityEngine;

public class Olive : MonoBehaviour {

    private float previousX;

    public void LateUpdate() 
	{
		float currentX = transform.localPosition.x;
		
		if(currentX > previousX)
		{
			if(currentX > 1600f)
			{
				transform.Translate(-1700f, 0f, 0f);
			}
		}
		else if( currentX < previousX)
		{
			if(currentX < -100f) 
			{
				transform.Translate(1700f, 0f, 0f);
			}
        }
		
		previousX = currentX;
		
		if (gameObject.GetComponent<Rigidbody>() != null)
		{
			gameObject.GetComponent<Rigidbody>().velocity = Vector3.ClampMagnitude(gameObject.GetComponent<Rigidbody>().velocity, 2500);
		}
	}
}
