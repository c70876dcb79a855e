/*
 * Builds a crew member's look from layered sprite sheets and bakes it into one small texture.
 * ApplyTextures picks a sheet from the shared texture table for each of seven layers (body, face,
 * armor, accessory, hair, helmet, tool), and takes a cell offset from the crew member's models and
 * equipment. CreateRenderTexture and UpdateRenderTexture then render the layered material once
 * through the paperdoll camera into a 32x32 render texture. That render is copied to a Texture2D
 * shown on theRealActualRenderer. In combat mode a coroutine then derives a double-size outline
 * texture from that render. Start or SetParentCrewMember must run first, because they find the
 * crew member and the renderer that ApplyTextures writes to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*! Paperdolls are the sliced body parts of a character's armor, hair, body, and etc. that are used as textures
 *  on a mesh that uses said textures to create a visual profile of said character. This function is key to 
 *  managing the visual appearance of crewmembers and their derivatives (scavengers.)
 */
public class CrewMemberPaperdoll : Paperdoll
{
	/// <summary>
	/// Indexed [layer, sheet], where ApplyTextures reads layer 0 as body, 1 face, 2 armor, 3
	/// accessory, 4 hair, 5 helmet and 6 tool. Start and SetParentCrewMember replace it with the
	/// manager's shared table.
	/// </summary>
	public Texture[,] textures;
	private CrewMember parentCrewMember;
	/// <summary>
	/// Holds the layered material. It stays null until Start or SetParentCrewMember finds a crew
	/// member, and ApplyTextures does nothing while it is null.
	/// </summary>
	private Renderer actualRenderer;
	public Shader outlineShader;
	/// <summary>
	/// The 32x32 target the paperdoll camera renders into. It is created once and reused by later
	/// ApplyTextures calls.
	/// </summary>
	private RenderTexture renderTexture;
	/// <summary>
	/// Copy of the last render read back from renderTexture. It is shown on theRealActualRenderer
	/// and used to refill renderTexture after focus returns.
	/// </summary>
	private Texture2D actualPaperdollTexture;
	/// <summary>
	/// Outline derived from the render at twice its width and height, shown through
	/// outlineRenderer.
	/// </summary>
	private Texture2D outlineRenderTexture;
	public Texture2D debugTexture;
	/// <summary>
	/// Shows the baked result. While it is null, no render texture is created or rendered.
	/// </summary>
	public MeshRenderer theRealActualRenderer;
	public Renderer outlineRenderer;
	private GameObject shaderCamera;
	/// <summary>
	/// Tint and alpha shared by SetPaperdollTint and SetPaperdollAlpha, so each keeps the part the
	/// other set.
	/// </summary>
	private Color color = Color.white;

	//! Gets and returns the paperdoll's renderer.
	public Renderer paperdollRenderer
	{
		get
		{
			return actualRenderer;
		}
	}

	//! Gets and returns the paperdoll's 2D texture.
	public Texture2D paperdollTexture
	{
		get
		{
			return actualPaperdollTexture;
		}
	}

	//! Sets the paperdoll's texture.
	/*! In this case, sets the master texture of a paperdoll to another texture.
	 */
	public override void SetPaperdollTextures (Texture[,] texts)
	{
		textures = texts;
	}

	//! Applies textures to UV coordinates for the head, armor, face, etc.
	public override void ApplyTextures ()
	{
		// There is nothing to draw on before Start or SetParentCrewMember has set a renderer.
		if (actualRenderer == null)
			return;

		// Each offset maps cell index i onto an 8x8 grid of 1/8-size cells: u = (i % 8) * 0.125
		// and v = 0.875 - (i / 8) * 0.125, so row 0 is the top row. Example: i = 10 gives column
		// 2, row 1, offset (0.25, 0.75).
		int i;
		// X is top right, Y its bottoom left, contrary to common belief
		if (parentCrewMember == null)
		{
			// Without a crew member, every layer points at cell numSprites[layer,0]+1, the same
			// cell used below for a hidden layer. Only armor, helmet and tool get a texture, from
			// sheet 0. The method returns before scales, colors and the render step.
			i = (PaperdollManager.instance.numSprites[0,0]+1); // +1 as we have the default on 0
			actualRenderer.material.SetTextureOffset("_MainTex",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
			
			i = (PaperdollManager.instance.numSprites[1,0]+1);
			actualRenderer.material.SetTextureOffset("_Face",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));

			
			i = (PaperdollManager.instance.numSprites[4,0]+1);
			actualRenderer.material.SetTextureOffset("_Hair",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
			
			i = (PaperdollManager.instance.numSprites[2,0]+1);

			actualRenderer.material.SetTexture("_Armor",textures[2,0]);
			actualRenderer.material.SetTextureOffset("_Armor",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));


			i = (PaperdollManager.instance.numSprites[3,0]+1);
			actualRenderer.material.SetTextureOffset("_Acc",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
			
			i = (PaperdollManager.instance.numSprites[5,0]+1);
			actualRenderer.material.SetTexture("_Helmet",textures[5,0]);
			actualRenderer.material.SetTextureOffset("_Helmet",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));

			i = (PaperdollManager.instance.numSprites[6,0]+1);
			actualRenderer.material.SetTexture("_Tool",textures[6,0]);
			actualRenderer.material.SetTextureOffset("_Tool",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));

			return;
		}

		// An assault-frame tool hides armor, hair and helmet below, whatever is equipped. The
		// empty-tool comparison comes first, so an empty tool never reaches usageContainer.
		bool noHelmetNecessary = parentCrewMember.tool != InventoryToolItem.empty && parentCrewMember.tool.usageContainer.type == ToolUsage.assault_frame;
		
		// Armor, helmet and tool take their sheet from the equipped item's sheetNumber; the other
		// layers use sheet 0.
		actualRenderer.material.SetTexture("_MainTex",textures[0,0]);
		actualRenderer.material.SetTexture("_Face",textures[1,0]);
		actualRenderer.material.SetTexture("_Armor",textures[2,parentCrewMember.armor.baseStats.model.sheetNumber]);
		actualRenderer.material.SetTexture("_Acc",textures[3,0]);
		actualRenderer.material.SetTexture("_Hair",textures[4,0]);
		// This only logs; the next line still indexes with the same sheetNumber.
		if(textures.Length <= parentCrewMember.helmet.baseStats.model.sheetNumber || 0 > parentCrewMember.helmet.baseStats.model.sheetNumber)
				Debug.Log("WHAT! "+parentCrewMember.helmet.baseStats.model.sheetNumber);
		actualRenderer.material.SetTexture("_Helmet",textures[5,parentCrewMember.helmet.baseStats.model.sheetNumber]);
		// A negative tool sheetNumber falls back to sheet 0.
		actualRenderer.material.SetTexture("_Tool",textures[6,(parentCrewMember.tool.baseStats.model.sheetNumber < 0) ? 0 : parentCrewMember.tool.baseStats.model.sheetNumber]);
		
		// Equipped means present and not the shared empty item. These flags choose the hidden
		// cells and the layer colors below.
		bool armorEquipped = parentCrewMember.armor != null && parentCrewMember.armor != InventoryArmorItem.empty;
		bool helmetEquipped = parentCrewMember.helmet != null && parentCrewMember.helmet != InventoryHelmetItem.empty;
		bool toolEquipped = parentCrewMember.tool != null && parentCrewMember.tool != InventoryToolItem.empty;
		
		// each sheet has 32*32 pixels, so we need to do this cheap trick
		// into UV coordinate-space
		i = parentCrewMember.bodyModel.sheetIndex;
		actualRenderer.material.SetTextureOffset("_MainTex",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
		
		i = parentCrewMember.faceModel.sheetIndex;
		actualRenderer.material.SetTextureOffset("_Face",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
		
		// A hidden layer uses the cell one past its category's sprite count. Example: with
		// numSprites[2,0] = 12, missing armor shows cell 13, at offset (0.625, 0.75).
		if(!armorEquipped || noHelmetNecessary)
			i = PaperdollManager.instance.numSprites[2,0]+1; // +1 as we have the default on 0
		else
			i = parentCrewMember.armor.baseStats.model.sheetIndex;
		
		actualRenderer.material.SetTextureOffset("_Armor",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
		
		i = parentCrewMember.accessoryModel.sheetIndex;
		
		actualRenderer.material.SetTextureOffset("_Acc",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-(Mathf.FloorToInt((float) i % 8f)))/8f)*0.125f));

		// Hair is hidden whenever a helmet is worn, so the two never overlap.
		if(helmetEquipped || noHelmetNecessary)
			i = PaperdollManager.instance.numSprites[4,0]+1; // +1 as we have the default on 0
		else
			i = parentCrewMember.hairModel.sheetIndex;
		
		actualRenderer.material.SetTextureOffset("_Hair",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));


		if(!helmetEquipped || noHelmetNecessary)
			i = PaperdollManager.instance.numSprites[5,0]+1;
		else
			i = parentCrewMember.helmet.baseStats.model.sheetIndex;
		
		actualRenderer.material.SetTextureOffset("_Helmet",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
		
		// A tool whose model has sheetIndex -1 is drawn as if no tool were equipped.
		if(!toolEquipped || parentCrewMember.tool.baseStats.model.sheetIndex == -1)
			i = PaperdollManager.instance.numSprites[6,0]+1;
		else
			i = parentCrewMember.tool.baseStats.model.sheetIndex;
		
		actualRenderer.material.SetTextureOffset("_Tool",new Vector2(Mathf.FloorToInt((float) i % 8f)*0.125f,0.875f-Mathf.FloorToInt((float) (i-Mathf.FloorToInt((float) i % 8f))/8f)*0.125f));
		
		// A scale of 0.125 makes each layer sample exactly one 1/8 cell at the offsets set above.
		actualRenderer.material.SetTextureScale("_MainTex",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Face",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Armor",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Acc",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Hair",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Helmet",new Vector2(0.125f,0.125f));
		actualRenderer.material.SetTextureScale("_Tool",new Vector2(0.125f,0.125f));

		actualRenderer.material.SetColor("_Color",parentCrewMember.bodyColor);
		actualRenderer.material.SetColor("_FaceColor",parentCrewMember.faceColor);
		actualRenderer.material.SetColor("_AccColor",parentCrewMember.accessoryColor);
		actualRenderer.material.SetColor("_HairColor",parentCrewMember.hairColor);

		// Equipment layers are set to white only when equipped; otherwise the material keeps its
		// previous color.
		if(armorEquipped)
			actualRenderer.material.SetColor("_ArmorColor",Color.white);
		if(helmetEquipped)
			actualRenderer.material.SetColor("_HelmetColor",Color.white);
		if(toolEquipped)
			actualRenderer.material.SetColor("_ToolColor",Color.white);

		// Bakes the layered material into the 32x32 texture. CreateRenderTexture returns early
		// after its first successful call.
		CreateRenderTexture();
		UpdateRenderTexture();

		// The outline is built by a coroutine on the Character two levels up, which waits for
		// application focus before reading the render.
		if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode)
			transform.parent.parent.GetComponent<Character>().StartCoroutine(CreateOutlineTextureNextFrame());
	}

	/// <summary>
	/// Waits and keeps the outline hidden while the GameManager is missing or the application is
	/// unfocused. If it had to wait, it copies the saved paperdoll texture back into renderTexture
	/// before the outline reads from it.
	/// </summary>
	IEnumerator CreateOutlineTextureNextFrame()
	{
		bool lostTextures = false;
		while(MonoSingletonMultiScene<GameManager>.instance == null || !MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
		{
			outlineRenderer.gameObject.SetActive(false);
			lostTextures = true;
			yield return null;
		}

		outlineRenderer.gameObject.SetActive(true);
		
		if(lostTextures)
			Graphics.Blit(actualPaperdollTexture,renderTexture);
		
		// main texture
		CreateOutlineRenderTexture();

		yield break;
	}

	//! Start function. Looks up the owning crew member and applies the paperdoll's textures.
	protected override void Start ()
	{
		// doing this manually is just so much easier than relying on the editor shitting itself
		// later note: yeah, easier. how fun!
		textures = new Texture[6,PaperdollManager.instance.maxNumSheets];
		// This replaces the allocation just made, so every paperdoll refers to the manager's
		// single shared array.
		textures = PaperdollManager.instance.crewMemberTextures;
		
		if(transform.parent.parent.gameObject == null)
			Debug.Log("Paperdoll's parent was null! Did you put the paperdoll or the renderer to the right place?");
		
		// Expects the paperdoll two levels below the Character; SetParentCrewMember looks only one
		// level up.
		Character tempChar = transform.parent.parent.gameObject.GetComponent<Character>();
		
		if (tempChar != null)
			parentCrewMember = tempChar.crewMember;
		
		// Returning here leaves actualRenderer unset, so ApplyTextures would do nothing.
		if(parentCrewMember == null)
		{
			Debug.Log("No CrewMember component found for some reason. Can't apply correct textures for characters!");
			return;
		}
		
		UITexture nguiTexture = gameObject.GetComponent<UITexture>();
			
		// it's an UI sprite
		if(nguiTexture != null)
			actualRenderer = nguiTexture.renderer;
		else
			actualRenderer = renderer;

		// take care - this makes them not receive any new shadows afterwards,
		// old shadows will vanish completely!
		actualRenderer.material.SetFloat("_Progress",1);
		
		ApplyTextures();
	}

	/// <summary>
	/// Sets the crew member and applies textures outside Start. If the direct parent has a
	/// Character, that Character's crewMember replaces the member passed in.
	/// </summary>
	public void SetParentCrewMember(CrewMember member)
	{
		parentCrewMember = member;
		
		// doing this manually is just so much easier than relying on the editor shitting itself
		// later note: yeah, easier. how fun!
		textures = new Texture[6,PaperdollManager.instance.maxNumSheets];
		textures = PaperdollManager.instance.crewMemberTextures;
		
		if(transform.parent.gameObject == null)
			Debug.Log("Paperdoll's parent was null! Did you put the paperdoll or the renderer to the right place?");
		
		Character tempChar = transform.parent.gameObject.GetComponent<Character>();
		
		if (tempChar != null)
			parentCrewMember = tempChar.crewMember;
		
		if(parentCrewMember == null)
		{
			Debug.Log("No CrewMember component found for some reason. Can't apply correct textures for characters!");
			return;
		}


		
		// Chooses the renderer the same way Start does, with extra logging. Unlike Start, it does
		// not set _Progress.
		UITexture nguiTexture = gameObject.GetComponent<UITexture>();
		
		// it's an UI sprite
		if(nguiTexture != null)
		{
			actualRenderer = nguiTexture.renderer;
			Debug.Log("ngui texture found");
			
			if(actualRenderer == null)
				Debug.Log("ngui renderer was null anyways");
		}
		else
			actualRenderer = renderer;
		
		ApplyTextures();
	}

	public void SetToForeGround()
	{
		actualRenderer.sortingLayerName = "Foreground";
	}
	
	public void SetCutRect(Vector4 rect)
	{
		actualRenderer.material.SetVector("_CutRect",rect);
		actualRenderer.material.SetVector("_Size",new Vector4(0.32f,0.32f,2.56f,2.56f));
	}

	protected override void Update ()
	{
		// this function usually shouldn't be used anymore
	}
	
	
	void CreateRenderTexture()
	{
		// seems to fix some issue
		if(theRealActualRenderer == null || renderTexture != null)
			return;
		
		// A 32x32 target with a 32-bit depth buffer, ARGB32 color and point filtering, so the
		// pixel art is not smoothed.
		renderTexture = new RenderTexture(32,32,32);
		renderTexture.antiAliasing = 1;
		renderTexture.anisoLevel = 1;
		renderTexture.format = RenderTextureFormat.ARGB32;
		renderTexture.Create();
		renderTexture.DiscardContents();
		
		renderTexture.filterMode = FilterMode.Point;
		
		theRealActualRenderer.material.SetTexture("_MainTex",renderTexture);
	}
	
	/// <summary>
	/// Writes one source pixel as a scale x scale block into a row-major array oldWidth*scale wide.
	/// Example: x = 3, y = 5, oldWidth = 32 and scale 2 fill indices 646, 647, 710 and 711. There
	/// is no bounds check, so colors must be large enough for the scaled size.
	/// </summary>
	public void FillScaledPixels(ref Color[] colors, int x, int y, int oldWidth, int scale, Color color)
	{
		for(int i = 0;i < scale;i++)
		{
			for(int j = 0;j < scale;j++)
			{
				colors[(y*scale+j)*oldWidth * scale + x * scale + i] = color;
			}
		}
	}
	
	/// <summary>
	/// Reads the render back while renderTexture is the active target. It marks the sprite's opaque
	/// edge pixels in white on a canvas twice as large and installs the result on outlineRenderer.
	/// </summary>
	void CreateOutlineRenderTexture()
	{
		if(MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode && outlineRenderer != null)
		{
			outlineRenderer.gameObject.SetActive(true);
			// The previously active render texture is put back once the outline is built.
			RenderTexture oldTex = RenderTexture.active;
			RenderTexture.active = renderTexture;
			outlineRenderTexture = new Texture2D(theRealActualRenderer.material.mainTexture.width,theRealActualRenderer.material.mainTexture.height,TextureFormat.ARGB32,false);
			outlineRenderTexture.filterMode = FilterMode.Trilinear;
			outlineRenderTexture.anisoLevel = 1;
			
			outlineRenderTexture.ReadPixels(new Rect(0,0,theRealActualRenderer.material.mainTexture.width,theRealActualRenderer.material.mainTexture.height),0,0);
			outlineRenderTexture.Apply(); // uh.. necessary? ready for some experiments, anyone?
			
			Color[] oldColors = outlineRenderTexture.GetPixels();
			
			float height = theRealActualRenderer.material.mainTexture.height;
			float width = theRealActualRenderer.material.mainTexture.width;
			int scale = 2;
			
			// Twice the width and height, so a 32x32 render gives 64x64 = 4096 colors. Entries
			// never filled stay transparent black, the default Color.
			Color[] blurredColors = new Color[Mathf.FloorToInt(width)*scale*Mathf.FloorToInt(height)*scale];

			// 3x3 matrix, $false as we don't want weights matrices
			bool[] m = new bool[9];
			
			// incorrect crash: indentation out of bounds, ok: small bounds, but no invalid access
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Only x and y from 2 to size-3 are tested, so every 3x3 neighbour index stays
					// inside oldColors. The outer border is never outlined.
					if(x-1 > 0 && x + 1 < width-1 && y-1 > 0 && y + 1 < height-1)
					{
						bool outline = false;
						// A pixel counts as solid when its alpha is above 0.1.
						m[0] = (oldColors[(y-1)*(int)width + x-1].a > 0.1f);
						m[1] = (oldColors[(y-1)*(int)width + x].a > 0.1f);
						m[2] = (oldColors[(y-1)*(int)width + x+1].a > 0.1f);
						m[3] = (oldColors[(y)*(int)width + x-1].a > 0.1f);
						m[4] = (oldColors[(y)*(int)width + x].a > 0.1f);
						m[5] = (oldColors[(y)*(int)width + x+1].a > 0.1f);
						m[6] = (oldColors[(y+1)*(int)width + x-1].a > 0.1f);
						m[7] = (oldColors[(y+1)*(int)width + x].a > 0.1f);
						m[8] = (oldColors[(y+1)*(int)width + x+1].a > 0.1f);
						// empty pixels and fully surrounded pixels are not outlined
						if(!m[4] || (m[0] && m[1] && m[2] && m[3] && m[5] && m[6] && m[7] && m[8]))
							outline = true;
						
						// Only a solid pixel with at least one non-solid neighbour is painted
						// white.
						if(!outline)
							FillScaledPixels(ref blurredColors,x,y,(int)width,scale,Color.white);
					}
					else
					{
						// don't block out the edge of the texture (might be smart if one would actually
						// have a model like this, but if we know we don't, there's no need to draw the entire
						// outline.
					}
				}
			}
			
			// create finished texture on real thing
			outlineRenderTexture = new Texture2D(Mathf.FloorToInt(width)*scale,Mathf.FloorToInt(height)*scale);
			// Clamp stops the outline from wrapping onto the opposite edge when sampled near the
			// border.
			outlineRenderTexture.wrapMode = TextureWrapMode.Clamp;
			outlineRenderTexture.SetPixels(blurredColors);
			outlineRenderTexture.Apply();
			
			outlineRenderer.material.SetTexture("_MainTex",outlineRenderTexture);

			RenderTexture.active = oldTex;
			
			// Fixed placement of the outline relative to the paperdoll. The outline is left
			// inactive afterwards.
			outlineRenderer.transform.localScale = new Vector3(0.37f,0.36f,1f);
			outlineRenderer.transform.localPosition = new Vector3(0,0.1634f,0.001f);
			outlineRenderer.gameObject.SetActive(false);
		}
		else
		{
			// Outside combat mode, the outline shows debugTexture instead.
			outlineRenderer.material.SetTexture("_MainTex",debugTexture);
		}
	}

	public void UpdateRenderTexture()
	{
		if(theRealActualRenderer == null)
			return;
		
		// Falls back to InitGame's camera when the manager has none, and stops if neither exists.
		Camera paperdollCamera = PaperdollManager.instance.paperdollCamera;
		
		if(paperdollCamera == null)
		{
			paperdollCamera = MonoSingleton<InitGame>.instance.paperdollCamera;
			if(paperdollCamera == null)
				return;
			if(!paperdollCamera.gameObject.activeInHierarchy)
				paperdollCamera.gameObject.SetActive(true);
		}
		
		if(MonoSingleton<InitGame>.instance.gameReady)
		{
		}
		
		// The paperdoll object is active only for this single render, and the outline is hidden so
		// it is not captured.
		gameObject.SetActive(true);
		outlineRenderer.gameObject.SetActive(false);
		
		// Centres the camera 0.16 above the parent, at z = -10.
		Vector3 pos = new Vector3(transform.parent.position.x,transform.parent.position.y+0.16f,-10);
		paperdollCamera.transform.position = pos;
		paperdollCamera.targetTexture = renderTexture;
		// The object is on the CrewMember layer only during Render, then returns to layer 0.
		gameObject.layer = LayerMask.NameToLayer("CrewMember");
		paperdollCamera.Render();
		gameObject.layer = 0;
		
		// A fresh Texture2D receives the pixels on each call and replaces the one shown on
		// theRealActualRenderer.
		actualPaperdollTexture = new Texture2D(renderTexture.width,renderTexture.height,TextureFormat.ARGB32,false);
		actualPaperdollTexture.filterMode = FilterMode.Point;
		RenderTexture.active = renderTexture;
		actualPaperdollTexture.ReadPixels(new Rect(0,0,renderTexture.width,renderTexture.height),0,0);
		actualPaperdollTexture.Apply();
		
		// without filtering
		theRealActualRenderer.material.SetTexture("_MainTex",actualPaperdollTexture);
		
		// Afterwards only the baked texture is visible, because the paperdoll object and the
		// camera are both switched off.
		gameObject.SetActive(false);
		
		paperdollCamera.gameObject.SetActive(false);
	}
	
	public void UpdateOutlineRenderTexture()
	{
		gameObject.SetActive(false);
	}

	//! Sets the paperdoll tint to another color.
	public void SetPaperdollTint(Color col)
	{
		// Keeps the current alpha, so a tint does not undo SetPaperdollAlpha.
		color = new Color(col.r,col.g,col.b,color.a);
		theRealActualRenderer.material.SetColor("_Color",color);
	}

	public void SetPaperdollAlpha(float alpha)
	{
		// Keeps the tint's RGB and changes only alpha.
		color = new Color(color.r,color.g,color.b,alpha);
		theRealActualRenderer.material.SetColor("_Color",color);
	}
	public void OnDestroy()
	{

		// Destroys the textures this component created at runtime along with it.
		Object.Destroy(outlineRenderTexture);
		Object.Destroy(renderTexture);
		Object.Destroy(actualPaperdollTexture);

		outlineRenderTexture = null;
		renderTexture = null;

		renderTexture = null;
	}
	public void OnApplicationFocus(bool focusStatus)
	{
	}
}
