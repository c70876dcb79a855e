/*
 * Drifts a cloud horizontally by windForce units every frame and wraps it across the sky. Once it
 * is more than 3 units beyond either edge of the span from skyStartX to skyStartX + skyWidth, it
 * jumps to 3 units past the opposite edge. The step is per frame, not scaled by frame time.
 */
using UnityEngine;

public class CloudController : MonoBehaviour
{
    bool windDirectionLeft;
    float windForce = 1;
    float skyWidth;
    float skyStartX;

    public void SetupCloud(bool isWindDirectionLeft, float force, float skyW, float skyStart_X)
    {
        windDirectionLeft = isWindDirectionLeft;
        windForce = force;
        skyWidth = skyW;
        skyStartX = skyStart_X;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Example: with start 0 and width 20, a cloud below -3 moves to 23 and one above 23 moves
        // to -3; the frame that wraps does not also apply wind.
        if (transform.position.x < skyStartX - 3)
        {
            transform.position = new Vector3(skyStartX + skyWidth + 3, transform.position.y, transform.position.z);
        }
        else if (transform.position.x > skyStartX + skyWidth + 3)
        {
            transform.position = new Vector3(skyStartX - 3, transform.position.y, transform.position.z);
        }
        else
            transform.position = new Vector3(transform.position.x + (windDirectionLeft ? -windForce : windForce), transform.position.y, transform.position.z);
    }
}
