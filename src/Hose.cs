/*
 * Draws a hose as a line through its child nodes. Each frame the endpoint objects move onto
 * optional target transforms, every child's z is spread between the two target depths, and the
 * line renderer receives those positions. LockNodes toggles the HosePart kinematic locks and
 * HosePartMomentum, and ResetNodes puts every node back on the hose origin.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hose : MonoBehaviour 
{

	public Transform startPositionTargetTransform;
	public Transform endPositionTargetTransform;
	
	public GameObject startPoint;
	public GameObject endPoint;
	public Vector3 endPointOffset;
	public LineRenderer lineRenderer;
	public Color lineStartColor, lineEndColor;
	
	[Range(0.01f, 0.2f)]
	public float lineStartWidth = .05f, lineEndWidth = .05f;

	[Range(0f, 1f)]
	public float zBuffer = .6f;
	
	private List<GameObject> childs = new List<GameObject>();
	
	public Sprite NodeSprite;
	
	// Use this for initialization
	void Start () {
		foreach(Transform child in transform){
			childs.Add(child.gameObject);
		}
		// The vertex count is fixed from the children present at Start, so children added later
		// are not drawn.
		lineRenderer.SetVertexCount(childs.Count);
	}
	
	// Update is called once per frame
	void Update () {
		
		
		if(startPositionTargetTransform != null)
		{
			startPoint.transform.position = startPositionTargetTransform.position;
		}
		
		if(endPositionTargetTransform != null)
		{
			endPoint.transform.position = endPositionTargetTransform.position + endPointOffset;
		}
		
		float startDepth = startPositionTargetTransform != null ? startPositionTargetTransform.position.z : transform.position.z;
		float endDepth = endPositionTargetTransform != null ? endPositionTargetTransform.position.z : transform.position.z;
		
		float delta = Mathf.Abs(startDepth - endDepth);
		
		// Both ends are pushed back by the same fraction of their depth gap. For example, a start
		// z of 2, an end z of 4 and a zBuffer of 0.6 give 3.2 and 5.2.
		startDepth += delta * zBuffer;
		endDepth += delta * zBuffer;
		
		
		for(int i = 0; i < childs.Count; i++)
		{
			// Each node's index, from 0 to Count-1, is remapped onto the two adjusted depths, and
			// only z changes; x and y come from physics.
			float z = Utils.RemapValue(i, 0, childs.Count - 1, startDepth, endDepth);
			Vector3 childPos = new Vector3(childs[i].transform.position.x, childs[i].transform.position.y, z);
			childs[i].transform.position = childPos;
			
			
			lineRenderer.SetPosition(i, childPos);
			
			if(NodeSprite != null)
			{
				childs[i].GetComponent<SpriteRenderer>().sprite = NodeSprite;
			}
		}
		
		lineRenderer.SetWidth(lineStartWidth, lineEndWidth);
		lineRenderer.SetColors(lineStartColor, lineEndColor);
		
	}
	
	public void LockNodes(bool lockEm)
	{
		foreach(GameObject obj in childs){
			HosePart part = obj.GetComponent<HosePart>();
			
			if(part != null && part.lockable)
			{
				part.Lock(lockEm);
			}
			
			HosePartMomentum momentum = obj.GetComponent<HosePartMomentum>();
			
			if(momentum != null)
			{
				// HosePartMomentum runs only while the nodes are locked.
				momentum.enabled = lockEm;
			}
		}
	}
	
	public void ResetNodes()
	{
		Vector3 parentVector = transform.position;
		
		foreach(GameObject obj in childs){
			obj.transform.position = parentVector;
		}
	}
}
