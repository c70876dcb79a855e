/*
 * Holds crew paperdoll sprite sheets in a grid with one row per category (body, faces, armor,
 * accessory, hair, helmets and hats, shields, in path order) and one column per sheet. numSprites
 * holds the count of Sprite assets found at each loaded path. Awake keeps the first instance
 * across scene loads with DontDestroyOnLoad, and later duplicates destroy only their component.
 * Start fills only the listed cells; all other texture cells stay null and their counts stay 0.
 * The two cameras are exposed here for other code to read.
 */
using UnityEngine;

/// <summary>
/// Main class that stores the sprite sheets.
/// </summary>
public class PaperdollManager : MonoBehaviour
{
	public int maxNumSheets = 10;

	public Texture2D[,] crewMemberTextures;
	public int[,] numSprites;

	public Camera paperdollCamera;
	public Camera outlineCamera;

	private static PaperdollManager myInstance;
	public static PaperdollManager instance
	{
		get
		{
			return myInstance;
		}
	}

	private void Awake()
	{
		if(myInstance != null)
        {
		  DestroyImmediate(this);
		  return;
		}

		DontDestroyOnLoad(gameObject);
		myInstance = this;
	}

    /// <summary>
	/// Initialize all sprite variables
	/// </summary>
	void Start ()
	{
		// Both grids are sized when Start runs, so maxNumSheets must be at least 3 because column
		// 2 is filled below.
		crewMemberTextures = new Texture2D[7, maxNumSheets];
		numSprites = new int[7, maxNumSheets];

		// Each texture is the first Texture2D that LoadAll returns for its path; a path holding no
		// Texture2D makes index 0 out of range.
		crewMemberTextures[0,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Body")[0];
		crewMemberTextures[1,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Faces")[0];
		crewMemberTextures[2,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Armors")[0];
		crewMemberTextures[2,1] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Armors2")[0];
		crewMemberTextures[2,2] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Actual_Light Armors")[0];
		crewMemberTextures[3,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Accessory")[0];
		crewMemberTextures[4,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Hair")[0];
		crewMemberTextures[5,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Helmets")[0];
		crewMemberTextures[5,1] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Helmets2")[0];
		crewMemberTextures[5,2] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/SpaceHats")[0];
		crewMemberTextures[6,0] = Resources.LoadAll<Texture2D>("Paperdolls/Crew/Shields")[0];
		
		// Loading the same paths as Sprite gives how many sprites each sheet is sliced into; for
		// example, a sheet cut into 12 sprites stores 12.
		numSprites[0,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Body").Length;
		numSprites[1,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Faces").Length;
		numSprites[2,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Armors").Length	;
		numSprites[2,1] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Armors2").Length;
		numSprites[2,2] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Actual_Light Armors").Length;
		numSprites[3,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Accessory").Length;
		numSprites[4,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Hair").Length;
		numSprites[5,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Helmets").Length;
		numSprites[5,1] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Helmets2").Length;
		// This counts Sprite assets, like the other entries.
		numSprites[5,2] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/SpaceHats").Length;
		numSprites[6,0] = 	Resources.LoadAll<Sprite>("Paperdolls/Crew/Shields").Length;
		
		
		
	}

	void Update ()
	{
	}

}
