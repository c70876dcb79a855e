/*
 * Builds a space-station room as tiled prefab geometry and wires up its doors, panels and light.
 * Generate sizes the room from the map's prefab dimensions, and Generate2 places a small
 * fixed-size room beside a door. The Instantiate coroutine picks one of three back-wall layouts,
 * adds light and shadow quads, fills the walls and corners, and places door pieces and the
 * spotlight. It then recurses through the door list to instantiate unvisited neighbours. The
 * prefab indices into roomPrefabs and parentMap.prefabDimensions are paired throughout: a tile
 * placed from roomPrefabs[n] is positioned using the size in prefabDimensions[n].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpaceStationRoom : Room 
{
	/// <summary>
	/// Assigned to the shadow quad in Instantiate, which then writes its _Bounds vector on the
	/// renderer's material.
	/// </summary>
	public Material shadowMaterial;
	/// <summary>
	/// Assigned to the lighting quad in Instantiate, which then writes its _LightBounds vector on
	/// the renderer's material.
	/// </summary>
	public Material lightMaterial;
	
	protected SpriteDimensions elevatorPanelDimensions;		//used only by the instantiate adjacent room items so that tile shifting cant hide the item
	protected GameObject elevatorPanelPrefab;				//used only by the instantiate adjacent room items so that tile shifting cant hide the item
	protected SpriteDimensions doorButtonDimensions;
	protected GameObject doorButtonPrefab;
	
	/// <summary>
	/// Spotlight object created by InstantiateLights without a parent, so OnDestroy must destroy it
	/// explicitly.
	/// </summary>
	protected GameObject lightObj2;

	public SpaceStationRoom()
	{
	}
	
	/// <summary>
	/// Sizes the room from prefab dimensions. Floor height comes from prefab 0's height. Wall
	/// thickness and element length come from prefab 49, the same element that later fills the
	/// ceiling, bottom and side walls. Always returns true.
	/// </summary>
	public override bool Generate()
	{
		GenerateLists();
		
		roomType = RoomType.room;
		
		ambienceType = GetAmbienceSoundType();
		
		SetFloorHeight(parentMap.prefabDimensions[0].height);
														//left wall height
		wallThickness = parentMap.prefabDimensions[49].height;
		wallElementLength = parentMap.prefabDimensions[49].width;

		return true;
	}
	
	

	/// <summary>
	/// Places a 2.5 by 2 room against a door. It starts at doorX when directionRight is set, or
	/// ends at doorX otherwise. It returns false without setting wall data when that rectangle
	/// overlaps an existing room on all 11 attempts.
	/// </summary>
	public override bool Generate2(float doorX,  float doorY, bool directionRight)
	{
		int attempt;
		for (attempt = 0; attempt < 11; attempt++)
		{
			if (directionRight)
			{			//direction right
				SetDimensions(doorX, doorY, /*dims x*/ 							2.5f, /*dims y*/ 2 * 1.0f);
				
				if (!pMap.RectOverlapsWithRoom(dimensions))
				{
					break;
				}
			}
			else 
			{
				float roomWidth = 2.5f;
				float roomHeight = 2 * 1.0f;
				SetDimensions(doorX - roomWidth, doorY, roomWidth, roomHeight);
				if (!pMap.RectOverlapsWithRoom(dimensions))
				{
					break;
				}
			}
		}
		// The counter reaches 11 only when no attempt hit the break.
		if (attempt == 11)
		{
			return false;
		}
		SetFloorHeight(parentMap.prefabDimensions[0].height);
		
														//left wall height
		wallThickness = parentMap.prefabDimensions[49].height;
		return true;
	}
	
	/// <summary>
	/// First back-wall layout. A background fill goes behind a row of prefab 31 and 35 tiles along
	/// the floor, with tiles from prefab 32 above them. Prefab 33 blocks are centred on the room's
	/// midpoint, and prefab 34 end caps sit at both sides. The left half of the floor row is
	/// random, and the right half mirrors it.
	/// </summary>
	public void InstantiateBackwall()
	{
		// The background rectangle is the interior grown by 0.06 on every side, so it is 0.12
		// wider and taller than the interior.
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - .06f, dimensions.y - .06f, (dimensions.width - wallThickness + .12f) , (dimensions.height - wallThickness + .12f)), -1);
		
		// Counts how many prefab 32 tiles fit between the two prefab 34 end caps, plus one, so the
		// row covers at least the interior.
		int tileCount = ((int)(((dimensions.width - wallThickness) - parentMap.prefabDimensions[34].width * 2) / (parentMap.prefabDimensions[32].width))) + 1;
		int tileCountMod4 = tileCount % 4;
		
		// Rounds the count up so that it always ends as 3 modulo 4. For example, 5 becomes 7, 6
		// becomes 7, 7 stays 7, and 8 becomes 11.
		if (tileCountMod4 == 1)
			tileCount +=2;
		else if (tileCountMod4 == 2)
			tileCount += 1;
		else if (tileCountMod4 == 3)
			tileCount = tileCount;
		else 
			tileCount += 3;


		// Half of the amount by which the rounded row overshoots the interior, so the overshoot is
		// split evenly past both sides. Example: interior width 10, end caps 1 wide, tiles 1 wide.
		// The count is (10 - 2) / 1 + 1 = 9, rounded up to 11, which gives (11 + 2 - 10) / 2 =
		// 1.5.
		float colliderWidth = (float)(((int)tileCount * parentMap.prefabDimensions[32].width) + parentMap.prefabDimensions[34].width * 2) - (dimensions.width - wallThickness);
		colliderWidth *= .5f;
		// With the example numbers, r2_x is x + 1 - 1.5 = x - 0.5 and r2_right is x - 0.5 + 8 + 3
		// = x + 10.5. The floor-row loop runs across this span.
		float r2_x = dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth;
		float r2_right = r2_x + (dimensions.width - wallThickness) - parentMap.prefabDimensions[34].width * 2 + (colliderWidth * 2);
		// The prefab 32 row sits on top of the floor row: floor height plus prefab 31 height.
		FillRowWithEdgeCutFlipEveryOther(roomPrefabs[32], (dimensions.y + parentMap.prefabDimensions[0].height) + parentMap.prefabDimensions[31].height,
			new Rect(
			dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
			(dimensions.y + parentMap.prefabDimensions[0].height) + parentMap.prefabDimensions[31].height,
			dimensions.width - wallThickness - parentMap.prefabDimensions[34].width + colliderWidth,
			dimensions.height - parentMap.prefabDimensions[0].height - parentMap.prefabDimensions[31].height),
			parentMap.prefabDimensions[34].width - colliderWidth - 1.5f * parentMap.prefabDimensions[32].width, -1);
		
		
		float pos = r2_x;
		// Centre of the interior. The block group and the mirror point of the floor row are both
		// measured from here.
		float pascalTreePos = dimensions.x + (dimensions.width - wallThickness) * .5f;
		
		
		// Records the random choice of each tile left of centre (true for prefab 35, false for
		// prefab 31), so the right half can replay them in reverse.
		List<bool> toggle = new List<bool>();
		// Number of recorded choices already replayed on the right half, counted from the end of
		// the list.
		int prevtoggle = 0;

		// Integer range with an exclusive top, so 0 to 3 blocks. Zero makes InsidePascalBlock
		// always false and GetPascalSpawnPoints return null.
		int pascalLevel = Random.Range(0, 4);
		do
		{
			// Tiles under a block are always prefab 35 and record nothing. On symmetric block
			// layouts, the two halves therefore stay aligned for mirroring.
			if (InsidePascalBlock(pascalLevel, pascalTreePos, parentMap.prefabDimensions[33].width, 
                parentMap.prefabDimensions[32].width * 4.48f, pos, parentMap.prefabDimensions[31].width))
			{
				AddSingleTileWithCustomRoom(roomPrefabs[35], pos,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					new Rect(
					dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
					parentMap.prefabDimensions[31].height));
					
				pos += parentMap.prefabDimensions[31].width;
			}
			else if (pos < pascalTreePos - parentMap.prefabDimensions[31].width * .5f)
			{
				if (Random.Range(0, 100) < 50)
				{
					AddSingleTileWithCustomRoom(roomPrefabs[31], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
						parentMap.prefabDimensions[31].height),
						false, false, true);
					
					pos += parentMap.prefabDimensions[31].width;
					toggle.Add(false);
				}
				else 
				{
					AddSingleTileWithCustomRoom(roomPrefabs[35], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
						parentMap.prefabDimensions[31].height));
						
					pos += parentMap.prefabDimensions[31].width;
					toggle.Add(true);
				}
			}
			else if (pos < pascalTreePos + parentMap.prefabDimensions[31].width * .5f)
			{
				if (Random.Range(0, 100) < 50)
				{
					AddSingleTileWithCustomRoom(roomPrefabs[31], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
						parentMap.prefabDimensions[31].height),
						false, false, true);
						
					pos += parentMap.prefabDimensions[31].width;
				}
				else 
				{
					AddSingleTileWithCustomRoom(roomPrefabs[35], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
						parentMap.prefabDimensions[31].height));
						
					pos += parentMap.prefabDimensions[31].width;
				}
			}
			else if (prevtoggle <= ((int)toggle.Count) - 1 && toggle[((int)toggle.Count) - 1 - prevtoggle] == true)
			{
				AddSingleTileWithCustomRoom(roomPrefabs[35], pos,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					new Rect(
					dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
					parentMap.prefabDimensions[31].height));
						
				pos += parentMap.prefabDimensions[31].width;
				
				prevtoggle++;
			}
			else 
			{
				AddSingleTileWithCustomRoom(roomPrefabs[31], pos,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					new Rect(
					dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
					parentMap.prefabDimensions[31].height),
					false, false, true);
						
				pos += parentMap.prefabDimensions[31].width;
				
				prevtoggle++;
			}
		}
		while (pos < r2_right);
		
		
		// The block tiles are placed at the same start positions that InsidePascalBlock tested,
		// using the same width and spacing arguments.
		float[] pascalSpawns = GetPascalSpawnPoints(pascalLevel, pascalTreePos, parentMap.prefabDimensions[33].width, parentMap.prefabDimensions[32].width * 4.48f);
		if (pascalSpawns != null)
		{
			foreach(float pascalSpawn in pascalSpawns)
			{
				AddSingleTileWithCustomRoom(roomPrefabs[33], pascalSpawn,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					new Rect(
					dimensions.x + parentMap.prefabDimensions[34].width - colliderWidth,
					(dimensions.y + parentMap.prefabDimensions[0].height),
					dimensions.width - wallThickness - parentMap.prefabDimensions[34].width*2 + colliderWidth*2,
					parentMap.prefabDimensions[31].height));
			}
		}
		

		// Left end cap, shifted left by the overshoot. The only true flag is the second, which the
		// right cap below does not pass.
		AddSingleTileWithCustomRoom(roomPrefabs[34], 
			(dimensions.x - colliderWidth), 
			(dimensions.y + parentMap.prefabDimensions[0].height),
			dimensions,
			false, true, false, false, false);
			
		// Right end cap, placed at the right edge of the interior less its own width, and shifted
		// right by the overshoot.
		AddSingleTileWithCustomRoom(roomPrefabs[34], 
			(dimensions.x+ colliderWidth) + dimensions.width - parentMap.prefabDimensions[34].width - wallThickness*2, 
			(dimensions.y + parentMap.prefabDimensions[0].height),
			new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height),
			false);
	}
	
	/// <summary>
	/// Second back-wall layout. Columns of prefab 38 or 41 at floor level are topped by prefab 36
	/// and then prefab 40, followed by a sparser pass of floor props every two columns.
	/// </summary>
	public void InstantiateBackwall2()
	{
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - .06f, dimensions.y - .06f, (dimensions.width - wallThickness + .12f) , (dimensions.height - wallThickness + .12f)), -1);
		
		// Column count, rounded up to an even number. Example: interior 10 and column width 1.5
		// give 10 / 1.5 = 6 (truncated) + 1 = 7, which becomes 8.
		int tileCount = ((int)((dimensions.width - wallThickness) / (parentMap.prefabDimensions[38].width))) + 1 ;
		if (tileCount % 2 == 1)
			tileCount += 1;
			
		// With the example, the overshoot is 8 * 1.5 - 10 = 2, so colliderWidth is 1, the row
		// spans x - 1 to x + 11, and the loop places 8 columns.
		float colliderWidth = ((float)tileCount * parentMap.prefabDimensions[38].width - (dimensions.width - wallThickness));
		colliderWidth *= .5f;
		float r2_x = dimensions.x - colliderWidth;
		float r2_right = r2_x + (dimensions.width - wallThickness) + colliderWidth * 2;
		float pos = r2_x;
		
		int place = 0;
		do
		{
			// This depends only on tileCount, so one pattern applies to the whole row. The example
			// count of 8 is divisible by 4 and takes the six-column pattern.
			int placeMod4 = tileCount % 4;
			if (placeMod4 != 0)
			{
				// Four-column pattern: positions 0 and 1 of each group of four use prefab 41, and
				// positions 2 and 3 use prefab 38.
				int placeModPattern = place % 4;
				if ((placeModPattern != 1) && (placeModPattern != 0))
				{
					AddSingleTileWithCustomRoom(roomPrefabs[38], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						(dimensions.x),
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness,
						parentMap.prefabDimensions[38].height),
						false, false, true);
				}
				else
				{
					AddSingleTileWithCustomRoom(roomPrefabs[41], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						(dimensions.x),
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness,
						parentMap.prefabDimensions[38].height));
				}
			}
			else
			{
				// Six-column pattern: positions 0 and 1 of each group of six use prefab 41, and
				// the other four use prefab 38.
				int placeModPattern = place % 6;
				if ((placeModPattern != 0) && (placeModPattern != 1))
				{
					AddSingleTileWithCustomRoom(roomPrefabs[38], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						(dimensions.x),
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness,
						parentMap.prefabDimensions[38].height),
						false, false, true);
				}
				else
				{
					AddSingleTileWithCustomRoom(roomPrefabs[41], pos,
						(dimensions.y + parentMap.prefabDimensions[0].height),
						new Rect(
						(dimensions.x),
						(dimensions.y + parentMap.prefabDimensions[0].height),
						dimensions.width - wallThickness,
						parentMap.prefabDimensions[38].height));
				}
			}
				
			// Stacked directly on the floor-level column, at floor plus prefab 38 height.
			AddSingleTileWithCustomRoom(roomPrefabs[36], pos,
				(dimensions.y + parentMap.prefabDimensions[0].height) + parentMap.prefabDimensions[38].height,
				new Rect(
				(dimensions.x),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				dimensions.width - wallThickness,
				parentMap.prefabDimensions[38].height + parentMap.prefabDimensions[36].height));
				
			// Top piece, placed above both lower pieces. Its clip rectangle is the whole interior.
			AddSingleTileWithCustomRoom(roomPrefabs[40], pos,
				(dimensions.y + parentMap.prefabDimensions[0].height  + parentMap.prefabDimensions[38].height + parentMap.prefabDimensions[36].height),
				new Rect(
				(dimensions.x),
				(dimensions.y),
				dimensions.width - wallThickness,
				dimensions.height - wallThickness));
				
			place++;
			pos += parentMap.prefabDimensions[38].width;
		}
		while (pos < r2_right);
		
		
		// Second pass over the same span, stepping two columns at a time. It restarts both the
		// position and the counter.
		pos = r2_x;
		place = 0;
		do 
		{
			int placeMod4 = tileCount % 4;
			if (placeMod4 != 0)
			{
				// With the four-column pattern, odd steps place prefab 42 and prefab 39. Even
				// steps place the prefab 43 and 44 pair half the time.
				int placeModPattern = place % 2;
				if ((placeModPattern != 0))
				{
					// The fixed offsets place this prop slightly left of and below the column
					// start, below the floor line.
					AddSingleTileWithCustomRoom(roomPrefabs[42], pos - 0.6294f,
						(dimensions.y - 0.49918f),
						new Rect(
						(dimensions.x),
						(dimensions.y),
						dimensions.width - wallThickness,
						dimensions.height - wallThickness),
						true, false, false);
						
					AddSingleTileWithCustomRoom(roomPrefabs[39], pos + parentMap.prefabDimensions[38].width - parentMap.prefabDimensions[39].width * .5f,
						(dimensions.y),
						new Rect(
						(dimensions.x),
						(dimensions.y),
						dimensions.width - wallThickness,
						dimensions.height - wallThickness),
						true, false, false);
				}
				else 
				{					
					if (Random.Range(0, 100) < 50)
					{
						AddSingleTileWithCustomRoom(roomPrefabs[43], pos + parentMap.prefabDimensions[38].width - parentMap.prefabDimensions[43].width * .5f,
							(dimensions.y + parentMap.prefabDimensions[0].height),
							new Rect(
							(dimensions.x),
							(dimensions.y),
							dimensions.width - wallThickness,
							dimensions.height - wallThickness));
					
						AddSingleTileWithCustomRoom(roomPrefabs[44], pos + parentMap.prefabDimensions[38].width - parentMap.prefabDimensions[44].width * .5f,
							(dimensions.y - 0.48165f),
							new Rect(
							(dimensions.x),
							(dimensions.y),
							dimensions.width - wallThickness,
							dimensions.height - wallThickness),
							true, false, false);
					}
				}
			}
			else
			{
				// With the six-column pattern, two of every three steps place prefab 42 and prefab
				// 39. On the third step, prefab 44 is always placed and prefab 43 only half the
				// time.
				int placeModPattern = place % 3;
				if ((placeModPattern != 0))
				{
					AddSingleTileWithCustomRoom(roomPrefabs[42], pos - 0.6294f,
						(dimensions.y - 0.49918f),
						new Rect(
						(dimensions.x),
						(dimensions.y),
						dimensions.width - wallThickness,
						dimensions.height - wallThickness),
						true, false, false);
						
					AddSingleTileWithCustomRoom(roomPrefabs[39], pos - 0.6294f,
						(dimensions.y),
						new Rect(
						(dimensions.x),
						(dimensions.y),
						dimensions.width - wallThickness,
						dimensions.height - wallThickness),
						true, false, false);
				}
				else
				{
					if (Random.Range(0, 100) < 50)
					{
						AddSingleTileWithCustomRoom(roomPrefabs[43], pos + parentMap.prefabDimensions[38].width - parentMap.prefabDimensions[43].width * .5f,
							(dimensions.y + parentMap.prefabDimensions[0].height),
							new Rect(
							(dimensions.x),
							(dimensions.y),
							dimensions.width - wallThickness,
							dimensions.height - wallThickness));
					}
					
					AddSingleTileWithCustomRoom(roomPrefabs[44], pos + parentMap.prefabDimensions[38].width - parentMap.prefabDimensions[44].width * .5f,
						(dimensions.y - 0.48165f),
						new Rect(
						(dimensions.x),
						(dimensions.y),
						dimensions.width - wallThickness,
						dimensions.height - wallThickness),
						true, false, false);
				}
			}
				
			place++;
			pos += parentMap.prefabDimensions[38].width * 2;
		}
		while (pos < r2_right);
	
	}
	
	/// <summary>
	/// Third back-wall layout: alternating prefab 45 and 46 columns, each two tiles tall, across
	/// the interior.
	/// </summary>
	public void InstantiateBackwall3()
	{
		FillRoomWithEdgeCutCustomRoom(roomPrefabs[1], new Rect(dimensions.x - .06f, dimensions.y - .06f, (dimensions.width - wallThickness + .12f) , (dimensions.height - wallThickness + .12f)), -1);
		
		// Counts prefab 45 and 46 pairs, plus one, with no parity rounding. Example: interior 10
		// and pair width 3 give 3 + 1 = 4 pairs, colliderWidth (12 - 10) / 2 = 1, and a span from
		// x - 1 to x + 11.
		int tileCount = ((int)((dimensions.width - wallThickness) / ((parentMap.prefabDimensions[45].width) + (parentMap.prefabDimensions[46].width)))) + 1;
		
		float colliderWidth = ((float)tileCount * ((parentMap.prefabDimensions[45].width) + (parentMap.prefabDimensions[46].width)) - (dimensions.width - wallThickness));
		colliderWidth *= .5f;
		float r2_x = dimensions.x - colliderWidth;
		float r2_right = r2_x + (dimensions.width - wallThickness) + colliderWidth * 2;
		float pos = r2_x;
		
		do
		{
			AddSingleTileWithCustomRoom(roomPrefabs[45], pos,
				(dimensions.y + parentMap.prefabDimensions[0].height),
				new Rect(
				(dimensions.x),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				dimensions.width - wallThickness,
				dimensions.height - (parentMap.prefabDimensions[0].height) - wallThickness),
				false, false, true);
							
			// The second tile of the column sits one tile height above the first and passes an
			// extra true flag.
			AddSingleTileWithCustomRoom(roomPrefabs[45], pos,
				(dimensions.y + parentMap.prefabDimensions[0].height) + parentMap.prefabDimensions[45].height,
				new Rect(
				(dimensions.x),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				dimensions.width - wallThickness,
				dimensions.height - (parentMap.prefabDimensions[0].height) - wallThickness),
				false, false, true, true);
								
			AddSingleTileWithCustomRoom(roomPrefabs[46], (pos + parentMap.prefabDimensions[45].width),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				new Rect(
				(dimensions.x),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				dimensions.width - wallThickness,
				dimensions.height - (parentMap.prefabDimensions[0].height) - wallThickness),
				false, false, true);
							
			AddSingleTileWithCustomRoom(roomPrefabs[46], (pos + parentMap.prefabDimensions[45].width),
				(dimensions.y + parentMap.prefabDimensions[0].height) + parentMap.prefabDimensions[46].height,
				new Rect(
				(dimensions.x),
				(dimensions.y + parentMap.prefabDimensions[0].height),
				dimensions.width - wallThickness,
				dimensions.height - (parentMap.prefabDimensions[0].height) - wallThickness),
				false, false, true, true);
				
			pos += (parentMap.prefabDimensions[45].width) + (parentMap.prefabDimensions[46].width);
		}
		while (pos < r2_right);
	}
	
	bool FoundInList(float x, List<float> list)
	{
		foreach(float f in list)
		{
			if (f < x + .0001f && f > x - .0001f)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Tests whether a floor tile lies strictly within one block of a row of pascalLevel blocks
	/// centred on treePos. Both the tile's start and its end must fall strictly between a block's
	/// edges. A tile exactly as wide as a block and aligned with it therefore returns false.
	/// </summary>
	bool InsidePascalBlock(int pascalLevel, float treePos, float pascalBlockWidth, float pascalBlockDistance, float colliderPos, float colliderWidth)
	{
		if (pascalLevel == 0)
			return false;
			
		// The group spans level * width + (level - 1) * spacing. Example: 2 blocks, width 1,
		// spacing 3, centre 10 give a span of 5, with blocks at 7.5 to 8.5 and 11.5 to 12.5.
		float startPos = treePos - ((float) (pascalLevel * pascalBlockWidth) + (pascalLevel - 1) * pascalBlockDistance) * 0.5f;
		float endPos = treePos + ((float) (pascalLevel * pascalBlockWidth) + (pascalLevel - 1) * pascalBlockDistance) * 0.5f;
		
		do
		{
			if ((colliderPos > startPos && colliderPos < startPos + pascalBlockWidth)
				&& (colliderPos + colliderWidth > startPos && colliderPos + colliderWidth < startPos + pascalBlockWidth))
				return true;
			
			// Moves to the next block start. The loop ends once a start reaches the far edge of
			// the group.
			startPos = startPos + pascalBlockWidth + pascalBlockDistance;
		}
		while (startPos < endPos);
		
		return false;
	}
	
	/// <summary>
	/// Returns the left edge of each block, computed like InsidePascalBlock. With the same example,
	/// the result is [7.5, 11.5]. Returns null for level 0.
	/// </summary>
	float[] GetPascalSpawnPoints(int pascalLevel, float treePos, float pascalBlockWidth, float pascalBlockDistance)
	{
		if (pascalLevel == 0)
			return null;
			
		float[] spawns = new float[pascalLevel];
		
		float startPos = treePos - ((float) (pascalLevel * pascalBlockWidth) + (pascalLevel - 1) * pascalBlockDistance) * 0.5f;
		for(int i = 0; i < pascalLevel; i++)
		{
			spawns[i] = (startPos + ((pascalBlockWidth + pascalBlockDistance) * i));
		}
		
		return spawns;
	}
	
	/// <summary>
	/// Builds the whole room. The back wall goes first, then the lighting and shadow quads, the
	/// outer walls, the door pieces, the side walls sized around door openings, the corners and the
	/// light. The room is then marked instantiated, and after one frame its neighbours are
	/// instantiated.
	/// </summary>
	public override IEnumerator Instantiate(Room fromRoom = null)
	{
		// Floor decal settings are set before any tiles are placed.
		floorDecalZ = .0001f;
		floorDecalExtraFloorHeight = 0;

		// Integer range with an exclusive top, so each of the three layouts can be chosen.
		int rand = Random.Range(0, 3);
		
		switch(rand)
		{
		case 0:
			InstantiateBackwall();
			break;
		case 1:
			InstantiateBackwall2();
			break;
		case 2:
			InstantiateBackwall3();
			break;
		}
		

		// Interior rectangle without the wall on the right and top. Both quads and their shader
		// vectors use it.
		Rect r = new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height - wallThickness); 
		GameObject lighting = AddQuad(r);
		lighting.renderer.material = lightMaterial;
		lighting.renderer.material.SetVector("_LightBounds", new Vector4(r.x, r.y, r.width, r.height));
		
		GameObject shadow = AddQuad(r);
		shadow.renderer.material = shadowMaterial;
		shadow.renderer.material.SetVector("_Bounds", new Vector4(r.width, r.height, 0, 0));
		
		//build left wall
		FillRowWithEdgeCut(roomPrefabs[0], dimensions.y, new Rect(dimensions.x - wallThickness, dimensions.y, wallThickness + dimensions.width, dimensions.height), false, 2);

		//build ceiling
		FillRoomSideStartingCenter(roomPrefabs[49], WallSide.ceiling, new Rect(dimensions.x, dimensions.y, dimensions.width - wallThickness, dimensions.height), -1, false, "no name");

		//build bottom
		FillRoomSideStartingCenter(roomPrefabs[49], WallSide.bottom, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width - wallThickness, dimensions.height), -1, false, "no name");

		//make the sides
		bool doorLeft = false;
		bool doorRight = false;
		
		// Only the last door on each side matters: a side counts as having a door if any door in
		// the list is on it.
		foreach(Door door in doorList)
		{
			Room[] rooms = door.getRooms;

			if (door.IsRoomToLeft(this))
			{
				doorRight = true;		//if the door is in the left side of this room, then the right side is opened
			}
			else
			{
				doorLeft = true;		//if the door is in the right side of this room, the the left side is opened
			}

			// fromRoom is null-tested here before its type is read, and the null check on the
			// next line still guards the inner block.
			if (!rooms[0].instantiated && !rooms[1].instantiated || fromRoom != null && fromRoom.type == RoomType.outside)
			{
				// Places the door frame, the door and the wall piece, then passes the door's
				// automatic component and size to both this door and the matching door of the
				// other room.
				if (fromRoom != null)
				{
					AddSingleTileWithCustomRoom(roomPrefabs[27],										//door frame next to the room shadow eg elevator
						door.position.x - wallThickness / 2 - parentMap.prefabDimensions[27].width / 2, 
						door.position.y + 0.121366f, 
						new Rect(dimensions.x - parentMap.prefabDimensions[27].width, dimensions.y - wallThickness, dimensions.width + parentMap.prefabDimensions[27].width * 3, dimensions.height + wallThickness), false,
						false, false, false, false, -1, "roomista");
					int doorLayer = AddSingleTileWithCustomRoom(roomPrefabs[3], 										//door
						door.position.x - wallThickness / 2 - parentMap.prefabDimensions[3].width / 2, 
						door.position.y + 0.121366f, 
						new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2 * wallThickness, dimensions.height), true,
						false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + door.getRooms[1].roomID + ")");

					//set up the automatic door
					DoorOpenAutomatic autodoor = layerList[doorLayer].itemList[0].gameObject.GetComponent<DoorOpenAutomatic>();
					if (autodoor != null)
						autodoor.SetDoor(door);

					Vector2 doorBounds = new Vector2(parentMap.prefabDimensions[3].width, parentMap.prefabDimensions[3].height);
					door.SetDoorData(autodoor, doorBounds);
					if (door.GetOtherRoom(this) == null)
						Debug.Log("other roomi oli nulli");
					if (door.GetOtherRoom(this).GetDoorLeadingTo(this) == null)
						Debug.Log("doori oli nulli");
					if (autodoor == null)
						Debug.Log("automatic oli nulli");
					door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(autodoor, doorBounds);

					// Flip is true when the room further left is the shorter one. Equal heights
					// give true only when getRooms[0] lies further left, because the else branch
					// also handles equal x.
					bool flipTheSpecialWall = false;			//some doors are above and some under the wall that is placed on the same level



					Room r1 = door.getRooms[0];
					Room r2 = door.getRooms[1];
					if (r1.boundaries.x < r2.boundaries.x)
					{
						if (r1.boundaries.height > r2.boundaries.height)
						{
							flipTheSpecialWall = false;
						}
						else
						{
							flipTheSpecialWall = true;
						}
					}
					else 
					{
						if (r1.boundaries.height > r2.boundaries.height)
						{
							flipTheSpecialWall = true;
						}
						else
						{
							flipTheSpecialWall = false;
						}
					}

					// The taller of the two rooms, plus one wall thickness, bounds the wall piece.
					float actualAvailableHeight = Mathf.Max(r1.boundaries.height + wallThickness, r2.boundaries.height + wallThickness);

					AddSingleTileWithCustomRoom(roomPrefabs[2],
						door.position.x - parentMap.prefabDimensions[2].width, door.position.y - wallThickness,
						new Rect(dimensions.x - parentMap.prefabDimensions[2].width, dimensions.y - wallThickness, dimensions.width + parentMap.prefabDimensions[2].width * 3, actualAvailableHeight), true, flipTheSpecialWall, 
                        false, false, false, -1, "roomista");
				}
			}
		}

		// A side without a door gets a full-height wall. A side with a door gets a wall that
		// starts deltaY above the floor, leaving the opening.
		if (!doorLeft)
		{
			FillRoomSideStartingCenter(roomPrefabs[49], WallSide.left, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height - wallThickness), -1, false, "no name");
		}
		else 
		{
			//find the difference in heights beteween this room and the outside
			//we know there is only one door

			Room otherRoom = GetRoomAtDirection(true);
			
			float deltaY = 0;
			// Elevator: the smaller of the shaft height less the horizontal gap to it, and prefab
			// 2's height less the wall. Outside: the latter alone. Other rooms: the larger of the
			// room's height and that value. Example: room height 3, prefab 2 height 2.5, wall 0.5
			// give max(3, 2) = 3.
			if (otherRoom.IsElevator())
			{
				deltaY = Mathf.Min(otherRoom.boundaries.height - (dimensions.x - otherRoom.boundaries.x), parentMap.prefabDimensions[2].height - wallThickness);
			}
			else if (otherRoom.type == RoomType.outside)
			{
				deltaY = parentMap.prefabDimensions[2].height - wallThickness;
			}
			else 
			{
				deltaY = Mathf.Max(otherRoom.boundaries.height, parentMap.prefabDimensions[2].height - wallThickness);
			}
			FillRoomSideStartingCenter(roomPrefabs[49], WallSide.left, new Rect(dimensions.x - wallThickness, dimensions.y + deltaY, dimensions.width, dimensions.height - deltaY - wallThickness), -1, false, " roomin lefti " + deltaY.ToString());
		}

		if (!doorRight)
		{
			FillRoomSideStartingCenter(roomPrefabs[49], WallSide.right, new Rect(dimensions.x, dimensions.y, dimensions.width + 2000 * wallThickness, dimensions.height - wallThickness), -1, false, "no name");
		}
		else 
		{
			//find the difference in heights beteween this room and the outside
			//we know there is only one door


			Room otherRoom = GetRoomAtDirection(false);
			// Same opening height rules as the left side, applied to the room on the other side.
			float deltaY = 0;
			if (otherRoom.IsElevator())
			{
				deltaY = Mathf.Min(otherRoom.boundaries.height - (dimensions.x - otherRoom.boundaries.x), parentMap.prefabDimensions[2].height - wallThickness);
			}
			else if (otherRoom.type == RoomType.outside)
			{
				deltaY = parentMap.prefabDimensions[2].height - wallThickness;
			}
			else 
			{
				deltaY = Mathf.Max(otherRoom.boundaries.height, parentMap.prefabDimensions[2].height - wallThickness);
			}
			FillRoomSideStartingCenter(roomPrefabs[49], WallSide.right, new Rect(dimensions.x, dimensions.y + deltaY, dimensions.width + 2000 * wallThickness, dimensions.height - deltaY - wallThickness), -1, false, " roomin righti " + deltaY.ToString());
		}
		





		//make corners
		if (parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y + dimensions.height - wallThickness * 0.5f, 0)) != null || 
		    parentMap.GetRoom(new Vector3(dimensions.x - wallThickness * 0.5f, dimensions.y + dimensions.height + 0.1f, 0)) != null)		//top left corner could be invisible if next room is empty
		{
			AddSingleTileWithCustomRoom(roomPrefabs[50], dimensions.x - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height));
		}
		else 
		{
			AddSingleTileWithCustomRoom(roomPrefabs[51], dimensions.x - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width, dimensions.height));
		}
		if (parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y + dimensions.height - wallThickness * 0.5f, 0)) != null ||
		    parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness * 0.5f, dimensions.y + dimensions.height + 0.1f, 0)) != null)
		{
			AddSingleTileWithCustomRoom(roomPrefabs[50], dimensions.x + dimensions.width - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height), false, false, false, false, false, -1, "top right corneri");
		}
		else 
		{
			AddSingleTileWithCustomRoom(roomPrefabs[51], dimensions.x + dimensions.width - wallThickness, dimensions.y + dimensions.height - wallThickness, new Rect(dimensions.x, dimensions.y, dimensions.width, dimensions.height), false, true, false, false, false, -1, "top right corneri");
		}
		
		// Bottom corners fall back to prefab 51 only when that side has no door. With a door and
		// no neighbour found, no corner tile is placed.
		if (parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness + 0.1f, dimensions.y - wallThickness - wallThickness * 0.5f, 0)) != null ||
		    parentMap.GetRoom(new Vector3(dimensions.x + dimensions.width + wallThickness - wallThickness * 0.5f, dimensions.y - wallThickness - 0.1f, 0)) != null)
		{
			AddSingleTileWithCustomRoom(roomPrefabs[50], dimensions.x + dimensions.width - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height), false, false, false, false, false, -1, "bottom right corneri");
		}
		else if (!doorRight)
		{
			AddSingleTileWithCustomRoom(roomPrefabs[51], dimensions.x + dimensions.width - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x, dimensions.y - wallThickness, dimensions.width, dimensions.height),false, true, false, true, false, -1, "bottom right corneri");
		}
		
		if (parentMap.GetRoom(new Vector3(dimensions.x - wallThickness - 0.1f, dimensions.y - wallThickness - wallThickness * 0.5f, 0)) != null ||
		    parentMap.GetRoom(new Vector3(dimensions.x - wallThickness * 0.5f, dimensions.y - wallThickness - 0.1f, 0)) != null)
		{
			AddSingleTileWithCustomRoom(roomPrefabs[50], dimensions.x - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height));
		}
		else if (!doorLeft)
		{
			AddSingleTileWithCustomRoom(roomPrefabs[51], dimensions.x - wallThickness, dimensions.y - wallThickness, new Rect(dimensions.x - wallThickness, dimensions.y - wallThickness, dimensions.width, dimensions.height), false, false, false, true, false, -1, "bottom left corneri");
		}

		InstantiateLights();
		InstantiateShadow();

		// Set before the neighbours are processed, so InstantiateNearbyRooms in a neighbouring
		// room of this class sees this room as done and does not build it again.
		instantiated = true;
		
		// Cached here for InstantiateAdjacentRoomRelatedItems, which runs later from
		// InstantiateNearbyRooms and reads the elevator panel fields.
		elevatorPanelDimensions = parentMap.prefabDimensions[26];
		elevatorPanelPrefab = roomPrefabs[26];
		doorButtonDimensions = parentMap.prefabDimensions[52];
		doorButtonPrefab = roomPrefabs[52];
		
		InstantiateEventElements();

		// The random seed is saved across the one-frame yield and restored afterwards, so code
		// running during that frame cannot shift the random sequence used next.
		int tempSeed = Random.seed;
		yield return null;
		Random.seed = tempSeed;
		// The caller's coroutine finishes only after every neighbour reached from here has
		// finished.
		yield return StartCoroutine(InstantiateNearbyRooms(fromRoom));
	}

	/// <summary>
	/// For each door, finds the room on the far side by roomID and places the panel for it. It then
	/// instantiates each room of the door that is neither fromRoom nor already built, one after
	/// another, passing this room as their fromRoom. This gives a depth-first walk over the door
	/// graph.
	/// </summary>
	protected virtual IEnumerator InstantiateNearbyRooms(Room fromRoom)
	{
		foreach(Door door in doorList)
		{
			Room otherRoom;
			
			if (door.getRooms[0].roomID == roomID)
			{
				otherRoom = door.getRooms[1];
			}
			else
			{
				otherRoom = door.getRooms[0];
			}
			
			InstantiateAdjacentRoomRelatedItems(door, otherRoom);

			if (door.getRooms[0].roomID != fromRoom.roomID && !door.getRooms[0].instantiated)
			{
				yield return StartCoroutine(door.getRooms[0].Instantiate(this));
			}
			if (door.getRooms[1].roomID != fromRoom.roomID && !door.getRooms[1].instantiated)
			{
				yield return StartCoroutine(door.getRooms[1].Instantiate(this));
			}
		}
	}

	/// <summary>
	/// Places the control beside a door: an elevator panel when the other room is an elevator,
	/// otherwise that room's door panel. Any RoomControl on the placed object is registered in
	/// controlList.
	/// </summary>
	protected virtual void InstantiateAdjacentRoomRelatedItems(Door door, Room otherRoom)
	{
		if (door.isVirtual)
		{
			return;
		}

		GameObject panelObject = null;

		//check the type of the adjacent room
		if (otherRoom.IsElevator())
		{
			SpriteDimensions dims = elevatorPanelDimensions;
			// The elevator panel sits one panel height above this room's floor top.
			Vector3 elevTilePos = new Vector3(door.position.x, dimensions.y + floorDimensions.height + dims.height, 0);
			// When IsRoomToLeft(this) is true, the panel moves left by the wall and 0.8 panel
			// widths. Otherwise it moves right by 0.8 panel widths.
			elevTilePos.x += door.IsRoomToLeft(this) ? -wallThickness - 0.8f * dims.width : 0.8f * dims.width;

			int layer = AddSingleTile(elevatorPanelPrefab, elevTilePos.x, elevTilePos.y, false, -1, "ElevatorButton " + otherRoom.name);
			panelObject = layerList[layer].itemList[0];
			ElevatorControl elevatorControl = panelObject.GetComponent<ElevatorControl>();

			if (elevatorControl != null)
			{
				elevatorControl.SetElevatorShaft((ElevatorShaft)otherRoom);
			}
		}
		else 
		{
			SpriteDimensions dims = otherRoom.GetDoorPanelDimensions();
			// An outside room uses the adjacent room's floor offset for the button height, and any
			// other type uses its own.
			Vector3 doorButtonPos = new Vector3(door.position.x, dimensions.y + floorDimensions.height + 
			                                                     	((type == RoomType.outside) ? otherRoom.GetDoorPanelFloorOffset() : GetDoorPanelFloorOffset()), 0);
			// When IsRoomToLeft(this) is true, the button moves left by the wall and 1.15 panel
			// widths. Otherwise it moves right by 0.15 widths.
			doorButtonPos.x += door.IsRoomToLeft(this) ? -wallThickness - 1.15f * dims.width : 0.15f * dims.width;

			// Named after the room it stands in and the room beyond its door.
			int layer = AddSingleTile(otherRoom.GetDoorPanelPrefab(), doorButtonPos.x, doorButtonPos.y, false, -1, "DoorButton " + name + " to " + otherRoom.name, -0.01f);
			panelObject = layerList[layer].itemList[0];
			DoorControl doorControl = panelObject.GetComponent<DoorControl>();

			if (doorControl != null)
			{
				doorControl.SetDoor(door);
			}
		}

		// panelObject is set in both branches, so the control lookup always has a placed object.
		RoomControl rc = panelObject.GetComponent<RoomControl>();
		if (rc != null)
		{
			controlList.Add(rc);
		}
	}

	/// <summary>
	/// Adds a spot light above the interior's horizontal centre. Position, intensity, colour and
	/// cookie come from roomSettings when present, with built-in defaults otherwise.
	/// </summary>
	protected virtual void InstantiateLights()
	{
		lightObj2 = new GameObject();
		lightObj2.transform.position = new Vector3(dimensions.x + (dimensions.width - wallThickness) * 0.5f, dimensions.y + 0.3f, -27.0f) +
			(roomSettings == null ? Vector3.zero : roomSettings.lightOffset);
		lightObj2.transform.localRotation = Quaternion.identity;
		Light light2 = lightObj2.AddComponent<Light>();
		light2.range = 60;
		light2.intensity = roomSettings == null ? .42f : roomSettings.lightIntensity;
		// The cone angle is chosen so the beam spans the interior width at z = 0, using the
		// light's actual z after any offset. Example: interior width 10 at z = -27 gives 2 *
		// atan(5 / 27), about 21 degrees.
		light2.spotAngle = Mathf.Rad2Deg * (Mathf.Atan2((dimensions.width - wallThickness) * 0.5f, -light2.transform.position.z) * 2);
		light2.type = LightType.Spot;
		light2.color = roomSettings == null ? new Color(1.0f, 0.454902f, 0.2901961f) : roomSettings.lightColor;
		light2.renderMode = LightRenderMode.ForcePixel;
		if (roomSettings != null)
			light2.cookie = roomSettings.cookie;
	}
	
	

	/// <summary>
	/// Places the entrance piece, prefab 98. It goes on this room's right edge when the room lies
	/// left of the outside area. Otherwise it goes on the left edge, flipped, with its own width
	/// subtracted.
	/// </summary>
	public override void InstantiateEntranceElements(Room outsideRoom)
	{
		if (dimensions.x < outsideRoom.boundaries.x)
		{
			AddSingleTileWithCustomRoom(parentMap.roomElementPrefabs[98], dimensions.x + dimensions.width - 0.01f, dimensions.y - wallThickness - 0.03075f, new Rect(outsideRoom.boundaries.x - .01f, outsideRoom.boundaries.y - wallThickness * 3, outsideRoom.boundaries.width, outsideRoom.boundaries.height), false, false, false, false, false, 0, "entrance");
		}
		else
		{
			AddSingleTileWithCustomRoom(parentMap.roomElementPrefabs[98], dimensions.x - wallThickness - parentMap.prefabDimensions[98].width + 0.01f, dimensions.y - 0.03075f - wallThickness, new Rect(outsideRoom.boundaries.x, outsideRoom.boundaries.y - wallThickness * 3, outsideRoom.boundaries.width + .01f, outsideRoom.boundaries.height), false, true, false, false, false, -1, "entrance");
		}
	}
	
	/// <summary>
	/// Places the same door frame, door and wall piece as the door branch of Instantiate, with no
	/// checks on which rooms are instantiated. The door tile and the wall piece pass false where
	/// Instantiate passes true.
	/// </summary>
	public override void ForceInstantiateDoorElements(Door door)
	{
		AddSingleTileWithCustomRoom(roomPrefabs[27],										//door frame next to the room shadow eg elevator
			door.position.x - wallThickness / 2 - parentMap.prefabDimensions[27].width / 2,
			door.position.y + 0.121366f,
			new Rect(dimensions.x - parentMap.prefabDimensions[27].width, dimensions.y - wallThickness, dimensions.width + parentMap.prefabDimensions[27].width * 3, dimensions.height + wallThickness), false,
			false, false, false, false, -1, "roomista");
		int doorLayer = AddSingleTileWithCustomRoom(roomPrefabs[3], 										//door
			door.position.x - wallThickness / 2 - parentMap.prefabDimensions[3].width / 2,
			door.position.y + 0.121366f,
			new Rect(dimensions.x - wallThickness, dimensions.y, dimensions.width + 2 * wallThickness, dimensions.height), false,
			false, false, false, false, -1, "Door ( " + door.getRooms[0].roomID + ", " + door.getRooms[1].roomID + ")");

		//set up the automatic door
		DoorOpenAutomatic autodoor = layerList[doorLayer].itemList[0].gameObject.GetComponent<DoorOpenAutomatic>();
		if (autodoor != null)
			autodoor.SetDoor(door);
		
		Vector2 doorBounds = new Vector2(parentMap.prefabDimensions[3].width, parentMap.prefabDimensions[3].height);
		door.SetDoorData(autodoor, doorBounds);
		door.GetOtherRoom(this).GetDoorLeadingTo(this).SetDoorData(autodoor, doorBounds);
		
		bool flipTheSpecialWall = false;			//some doors are above and some under the wall that is placed on the same level



		Room r1 = door.getRooms[0];
		Room r2 = door.getRooms[1];
		// Same flip rule as in Instantiate: true when the room further left is the shorter one.
		if (r1.boundaries.x < r2.boundaries.x)
		{
			if (r1.boundaries.height > r2.boundaries.height)
			{
				flipTheSpecialWall = false;
			}
			else
			{
				flipTheSpecialWall = true;
			}
		}
		else 
		{
			if (r1.boundaries.height > r2.boundaries.height)
			{
				flipTheSpecialWall = true;
			}
			else
			{
				flipTheSpecialWall = false;
			}
		}
		
		float actualAvailableHeight = Mathf.Max(r1.boundaries.height + wallThickness, r2.boundaries.height + wallThickness);
		
		
		AddSingleTileWithCustomRoom(roomPrefabs[2],
			door.position.x - parentMap.prefabDimensions[2].width, door.position.y - wallThickness,
			new Rect(dimensions.x - parentMap.prefabDimensions[2].width, dimensions.y - wallThickness, dimensions.width + parentMap.prefabDimensions[2].width * 3, actualAvailableHeight), false, flipTheSpecialWall,
		         false, false, false, -1, "roomista");
	}
	
	/// <summary>
	/// The base cleanup runs first. The spotlight object has no parent, so it is destroyed here and
	/// the reference is cleared.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		Destroy(lightObj2);
		lightObj2 = null;
	}

}
