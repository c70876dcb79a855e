/*
 * Moves a marker hop by hop along an A* path to points the player clicks. A left mouse release
 * raycasts against layer 20 and rounds the hit with a 0.5 precision. It then asks the Seeker for a
 * path and flashes a small green cube over the target. OnPathComplete keeps only paths without
 * errors. Update waits timeBetweenMovements between hops and runs DoMovement, which glides the
 * marker to the next waypoint while shrinking and regrowing it.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class GalaxyMapMobileElement : MonoBehaviour
{
    Seeker seeker;
    public Path path;
    int currentWaypoint;
    public float nextWaypointDistance = 0.01f;
    float timeBetweenMovements = 0.25f;
    float timeWaited = 0;
    bool movementStarted;

    // Use this for initialization
    public void Start()
    {
        seeker = GetComponent<Seeker>();
    }

    public void SearchForNewPath(Vector3 targetPos)
    {
        seeker.StartPath(transform.position, targetPos, OnPathComplete);
    }

    public void OnPathComplete(Path p)
    {
        if (!p.error)
        {
            path = p;
            // Waypoint 0 is taken as the current position, so movement starts with the second
            // point.
            currentWaypoint = 1;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            Physics.Raycast(r, out hit, 100, 1 << 20);
            Vector3 pos = new Vector3(Utils.FloorFloatToPrecision(hit.point.x, 0.5f), Utils.FloorFloatToPrecision(hit.point.y, 0.5f) + 0.01f, Utils.FloorFloatToPrecision(hit.point.z, 0.5f));
            Debug.Log(hit.point + " " + pos);
            // Adds 0.25 on x and z, which is half of the 0.5 precision used above.
            SearchForNewPath(pos + new Vector3(0.25f, 0.01f, 0.25f));
            GameObject hex = GameObject.CreatePrimitive(PrimitiveType.Cube);
            hex.transform.position = pos + new Vector3(0.25f, 1.1f, 0.25f);
            hex.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            hex.transform.renderer.material.color = Color.green;
            Destroy(hex, 1.5f);
        }

        if (path == null)
        {
            return;
        }

        // Once past the last waypoint, the marker is held on the final point, raised by 0.01.
        if (currentWaypoint >= path.vectorPath.Count)
        {
            transform.position = path.vectorPath[currentWaypoint - 1] + new Vector3(0, 0.01f, 0);
        }
        else
        {
            timeWaited += Time.deltaTime;

            // movementStarted stops a second coroutine from starting while a hop is still running.
            if (timeWaited > timeBetweenMovements && !movementStarted)
            {
                StartCoroutine(DoMovement());
            }
        }
    }

    IEnumerator DoMovement()
    {
        movementStarted = true;
        Vector3 oldPos = transform.position;
        Vector3 oldScale = transform.localScale;

        float startTime = Time.time;
        do
        {
            transform.position = Vector3.Lerp(oldPos, path.vectorPath[currentWaypoint], (Time.time - startTime) / timeBetweenMovements);


            // The scale shrinks toward 0.1 over the first half of the hop and grows back over the
            // second half. With the 0.25 s hop time, the smallest size comes at 0.125 s.
            if (Time.time - startTime < timeBetweenMovements / 2)
            {
                transform.localScale = Vector3.Lerp(oldScale, new Vector3(0.1f, 0.1f, 0.1f), (Time.time - startTime) / (timeBetweenMovements / 2));
            }

            if (Time.time - startTime >= timeBetweenMovements / 2)
            {
                transform.localScale = Vector3.Lerp(new Vector3(0.1f, 0.1f, 0.1f), oldScale, (Time.time - startTime - timeBetweenMovements / 2) / (timeBetweenMovements / 2));
            }

            yield return null;
        }
        while (Time.time - startTime < timeBetweenMovements);

        // Snaps exactly onto the waypoint, since the last lerp frame can stop short. It also
        // restores the scale before advancing to the next waypoint.
        transform.position = path.vectorPath[currentWaypoint] + new Vector3(0, 0.01f, 0);
        transform.localScale = oldScale;

        currentWaypoint++;


        timeWaited = 0;
        movementStarted = false;
    }
}
