/*
 * Builds a test hose at start: a kinematic end point, numPoints joint-and-link pairs, then one
 * more pair whose link is a kinematic end point, all parented under a new root object. Each
 * joint's left side connects to the previous link's body and its right side to the link made with
 * it, while lastLinkableObject carries the chain forward from one call to the next. Every frame
 * the inspector values are pushed onto all joints and bodies, so they can be tuned while playing.
 * Destroying this component removes the whole hose.
 */
using UnityEngine;
using System.Collections.Generic;

public class HoseTest : MonoBehaviour {
	public GameObject HosePartSpritePrefab;
	public GameObject HoseJointPrefab;
	public GameObject lastLinkableObject;
	public Sprite PointSprite;
	public List<HosePart> HoseParts = new List<HosePart>();
	public List<GameObject> Parts = new List<GameObject>();
	[Range(0.005f, 0.1f)]
	public float jointDistance = 0.1f;
	[Range(0f, 4f)]
	public float jointFrequency = 2f;
	[Range(0f, 1f)]
	public float jointDampingRation = 1f;
	[Range(0.1f, 20f)]
	public float PointScale = 5f;
	[Range(0f, 5f)]
	public float LinearDamping = 0f;
	[Range(0f, 1f)]
	public float GravityScale = 1f;
	[Range(1, 10)]
	public int numPoints = 5;	

	private GameObject HoseRoot;
	
	public void Start()
	{
		HoseRoot = new GameObject("Hose");
		HoseRoot.transform.position = transform.position;

		// The end point must exist first because every InstantiateLink call reads
		// lastLinkableObject's Rigidbody2D.
		InstantiateEndPoint(transform.position);
		
		for (int i = 0; i < numPoints; i++)
		{
			InstantiateLink(lastLinkableObject.GetComponent<Rigidbody2D>());
		}
		
		// This extra pair closes the chain, so numPoints = 5 gives 6 joints and 1 + 2 * 6 = 13
		// entries in Parts.
		InstantiateLink(lastLinkableObject.GetComponent<Rigidbody2D>(), true);
	}
	
	private void InstantiateEndPoint(Vector3 position)
	{
		GameObject newLink = (GameObject)Instantiate(HosePartSpritePrefab, position, Quaternion.identity);
		
		newLink.transform.parent = HoseRoot.transform;
		
		newLink.name = "EndPoint";
		newLink.GetComponent<SpriteRenderer>().sprite = PointSprite;
		newLink.GetComponent<Rigidbody2D>().isKinematic = true;

		Parts.Add(newLink);
		lastLinkableObject = newLink;
	}
	
	private void InstantiateLink(Rigidbody2D connectTo, bool kinematicPoint = false)
	{
		// The joint spawns 0.1 to the right of the body it hangs from and the new link 0.2 to the
		// right, so each pair steps the chain 0.2 along x.
		GameObject hoseJoint = (GameObject)Instantiate(HoseJointPrefab, connectTo.gameObject.transform.position + new Vector3(0.1f, 0.0f, 0.0f), Quaternion.identity);
		
		hoseJoint.name = "joint";
		
		hoseJoint.GetComponent<SpriteRenderer>().sprite = PointSprite;
		
		HosePart hp = hoseJoint.GetComponent<HosePart>();
		
		hp.LeftJoint.connectedBody = connectTo;
		
		HoseParts.Add(hp);
		Parts.Add(hoseJoint);

		hoseJoint.transform.parent = HoseRoot.transform;
		
		GameObject newLink = (GameObject)Instantiate(HosePartSpritePrefab, connectTo.gameObject.transform.position + new Vector3(0.2f, 0.0f, 0.0f), Quaternion.identity);
		
		newLink.name = "Link";
		
		newLink.GetComponent<SpriteRenderer>().sprite = PointSprite;
		
		Parts.Add(newLink);
		
		hp.RightJoint.connectedBody = newLink.GetComponent<Rigidbody2D>();
		
		if (kinematicPoint)
		{
			newLink.GetComponent<Rigidbody2D>().isKinematic = true;
			newLink.name = "EndPoint";
		}
		
		newLink.transform.parent = HoseRoot.transform;

		lastLinkableObject = newLink;
	}
	
	/// <summary>
	/// HoseParts holds every joint and Parts every body, end points included, so these settings
	/// reach all of them; every object in Parts needs a SpriteRenderer and a Rigidbody2D.
	/// </summary>
	private void Update()
	{
		foreach (HosePart hp in HoseParts)
		{
			hp.SetValues(jointDistance, jointDampingRation, jointFrequency);
		}
		
		foreach (GameObject go in Parts)
		{
			go.GetComponent<SpriteRenderer>().sprite = PointSprite;
			
			go.transform.localScale = new Vector3(PointScale, PointScale, PointScale);
			
			go.GetComponent<Rigidbody2D>().drag = LinearDamping;
			
			go.GetComponent<Rigidbody2D>().gravityScale = GravityScale;
		}
	}
	
	public void OnDestroy()
	{
		// Links and joints are children of the root, so destroying it removes the whole hose.
		Destroy(HoseRoot);
		HoseRoot = null;
	}
}
