using UnityEngine;

//This example script has nothing to do with the blur effect, it exists to show how dynamically setting the properties of a
//material can be exposed and controlled via Unity's editor. The blur value can be adjusted interactively via this script
//by using the 'up' and 'down' arrow keys.

public class BlurControl : MonoBehaviour
{
	//The value determines the strength of the blur, it can go between 0 and whatever you want, the further away
	//from 0 the more strength and therefore the more obvious it will be.
	float value;

    // Use this for initialization
    void Start()
    {
        // The value is sent straight to the "_blurSizeXY" shader property.
        value = 0.0f; // Start it with no actual blur so its not a full black plane
        renderer.material.SetFloat("_blurSizeXY", value); // Update the shader to use our value
    }

    // Update is called once per frame
    void Update()
    {
        // Check for input from the keyboard (For testing purposes really)
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Update our value with the change since the last Update call
            value += Time.deltaTime;

            // Pin the value between the set boundaries
			if (value > 20)
			{
				value = 20;
			}
            
            // Update the shader with our blur amount
            renderer.material.SetFloat("_blurSizeXY", value);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            // Update our value with the change since the last Update call
            value = (value - Time.deltaTime) % 20;

            // Pin the value between the set boundaries
            if (value < 0)
                value = 0;

            // Update the shader with our blur amount
            renderer.material.SetFloat("_blurSizeXY", value);
        }

    }

    void OnGUI()
    {
        // Silly little bit of GUI to tell the user how to interact :D
		GUI.TextArea(new Rect(10, 10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: " + value);
    }
}
