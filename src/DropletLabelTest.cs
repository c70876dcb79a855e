/*
 * For testing, adds a damage label over every listed entity: a mouse click uses a random amount
 * from 5 to 80, and Space does the same with the extra true flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropletLabelTest : MonoBehaviour {

	public List<GameEntity> entities = new List<GameEntity>();

	void Start () {
	
	}
	
	void Update () {
		if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
			foreach (var entity in entities)
			{
				MessageDisplay.instance.AddOrUpdateDamageLabel(entity, Random.Range(5f, 80f), 1.5f);

			}
		}

		if(Input.GetKeyDown(KeyCode.Space)) {
			foreach (var entity in entities)
			{
				float amount = Random.Range(5, 15) * 100;
				MessageDisplay.instance.AddOrUpdateDamageLabel(entity, Random.Range(5f, 80f), 1.5f, true);
			}
		}
	}
}
