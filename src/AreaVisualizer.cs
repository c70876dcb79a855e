/*
 * Draws an attack-range area as a scaled quad and passes radius, colors, a vertical offset and the
 * current time to its material. TryUpdateVisualizer binds a room and character and sizes the area
 * to the weapon range. SetArea, ResetArea and SetColors adjust the area after that. Update keeps
 * the area centered on the character each frame. While Shift is held over a hovered entity, it
 * shows that entity's aggro range instead.
 */
using UnityEngine;

public class AreaVisualizer : MonoBehaviour {

	private Room currentRoom;
	private Character currentCharacter;

	/// <summary>
	/// Weapon range captured at the last bind; ResetArea returns to it after the area has been
	/// resized.
	/// </summary>
	private float initialRange;

	//singleton
	private static AreaVisualizer myInstance;
	
	public static AreaVisualizer instance {
		get {
			return myInstance;
		}
	}
	
	/// <summary>
	/// Only the first instance to wake registers; later instances stay alive but cannot be reached
	/// through instance.
	/// </summary>
	void Awake() {
		if(myInstance == null) {
			myInstance = this;
		}
	}

	/// <summary>
	/// Skips the work when both arguments match the current binding, so a new weapon range on the
	/// same character is not picked up here. Example: range 3 gives an x scale of 3*2+0.5 = 6.5. A
	/// floor at y 1 with height 2.03 centers the quad at 1+0.03+2.00/2 = 2.03, with a y scale of
	/// 2.00.
	/// </summary>
	public void TryUpdateVisualizer(Room room, Character character) {
		//No need to update if room and character are the same

		if(currentRoom == room && currentCharacter == character) 
			return;


		Vector3 position = new Vector3(character.transform.position.x, 
		                               room.floorBoundaries.y+0.03f+(room.floorBoundaries.height-0.03f)/2f, 0);
		Vector3 scale = new Vector3(character.weapon.actualStats.baseStats.weaponRange*2f+0.5f, 
		                            room.floorBoundaries.height-0.03f, 1f);

		transform.position = position;
		transform.localScale = scale;

		currentRoom = room;
		currentCharacter = character;

		initialRange = character.weapon.actualStats.baseStats.weaponRange;

		SetArea(initialRange);
		SetColors(currentCharacter.actualStatics.baseStats.characterClass);

	}

	/// <summary>
	/// Does nothing until TryUpdateVisualizer has bound a room and character. _Radius gets the raw
	/// radius, while the quad is 0.5 wider than the diameter.
	/// </summary>
	public void SetArea(float radius)
	{
		if(currentCharacter == null || currentRoom == null)
			return;
				
		Vector3 scale = new Vector3(radius*2f+0.5f, 
		                            currentRoom.floorBoundaries.height-0.03f, 1f);

		transform.localScale = scale;
		renderer.material.SetFloat("_Radius", radius);
	}

	/// <summary>
	/// Same sizing as the other overload, but it takes the room as an argument and has no null
	/// guard, so it can size the area for an entity in another room.
	/// </summary>
	public void SetArea(float radius, Room currentRoom)
	{
		
		Vector3 scale = new Vector3(radius*2f+0.5f, 
		                            currentRoom.floorBoundaries.height-0.03f, 1f);
		
		transform.localScale = scale;
		renderer.material.SetFloat("_Radius", radius);
	}

	public void ResetArea(){
		SetArea(initialRange);
	}

	public void ToggleVisualizer(bool active) {
		renderer.enabled = active;
	}

	public void SetColors(CharacterClass cclass)
	{
		Color fill;
		Color line;

		switch(cclass) {
			case CharacterClass.scout:
				fill = new Color(150f/255f, 32f/255f, 255/255f, 149f/255f);
				line = new Color(59f/255f, 0f/255f, 105f/255f, 98f/255f);
				break;
			case CharacterClass.vanguard:
				fill = new Color(202f/255f, 122f/255f, 0, 149f/255f);
				line = new Color(161/255f, 104f/255f, 1/255f, 98f/255f);
				break;
			case CharacterClass.medic:
				fill = new Color(65f/255f, 166f/255f, 40f/255f, 149f/255f);
				line = new Color(31f/255f, 135f/255f, 31f/255f, 98f/255f);
				break;
			case CharacterClass.engineer:
				fill = new Color(6f/255f, 110/255f, 161/255f, 255/255f);
				line = new Color(0, 85f/255f, 135f/255f, 255/255f);
				break;
			case CharacterClass.marine:
				fill = new Color(161/255f, 6f/255f, 6f/255f, 255/255f);
				line = new Color(182/255f, 0, 0, 255/255f);
				break;
			// Unknown classes get the medic colors turned gray by averaging their red, green and
			// blue channels, keeping the original alpha.
			default: //For any future additions
				Color f1 = new Color(65f/255f, 166f/255f, 40f/255f, 149f/255f);
				float gray = (f1.r+f1.g+f1.b)/3f;
				fill = new Color(gray, gray, gray, f1.a);
				Color l1 = new Color(31f/255f, 135f/255f, 31f/255f, 98f/255f);
				gray = (l1.r+l1.g+l1.b)/3f;
				line = new Color(gray, gray, gray, l1.a);
				break;
		}

		renderer.material.SetColor("_node_6190", fill);
		renderer.material.SetColor("_EdgeColor", line);
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// While Shift is held, the area follows the hovered entity's aggro range. Releasing Shift
		// moves the area back to the character, but the scale stays until SetArea or ResetArea
		// runs.
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			GameEntity e = CombatUI.instance.hoveredEntity;
			
			if(renderer.enabled) {
				if(e != null) {
					SetArea(e.AggroRange, e.currentRoom);
					
					// _deltaY is the floor center's height minus the bound character's height.
					renderer.material.SetFloat ("_deltaY",
					       currentRoom.floorBoundaries.y+0.03f+(currentRoom.floorBoundaries.height-0.03f)/2f - currentCharacter.transform.position.y);

					Vector3 position = new Vector3(e.transform.position.x, 
					                               currentRoom.floorBoundaries.y+0.03f+(currentRoom.floorBoundaries.height-0.03f)/2f, 0);
					transform.position = position;
					
					renderer.material.SetFloat("_CurrentTime", Time.realtimeSinceStartup);
				}
			}

		}
		else if(currentCharacter != null && renderer.enabled){
			renderer.material.SetFloat ("_deltaY",
			                            currentRoom.floorBoundaries.y+0.03f+(currentRoom.floorBoundaries.height-0.03f)/2f - currentCharacter.transform.position.y);
			
			Vector3 position = new Vector3(currentCharacter.transform.position.x, 
			                               currentRoom.floorBoundaries.y+0.03f+(currentRoom.floorBoundaries.height-0.03f)/2f, 0);
			transform.position = position;

			renderer.material.SetFloat("_CurrentTime", Time.realtimeSinceStartup);
		}
	}
}
