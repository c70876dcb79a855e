/*
 * Holds a colour index per side, 0 to 3 by default; the static offset tables, indexed by colour,
 * place each side's border corridor. GetColor returns white for any other index.
 */
using UnityEngine;

public class WangTile{
	
	/*
	0 = red
	1 = green
	2 = blue
	3 = yellow
	*/
	
	public int[] colors;
	
	public static float[] colorsXoffset = new float[4];
	public static float[] colorsYoffset = new float[4];
	
	public WangTile(){
		colors = new int[4];
		colors[0] = 0;
		colors[1] = 1;
		colors[2] = 2;
		colors[3] = 3;
	}
	
	public Color GetColor(int side){
		switch(colors[side]){
			case 0:
				return Color.red;
			case 1:
				return Color.green;
			case 2:
				return Color.blue;
			case 3:
				return Color.yellow;
		}
		return Color.white;
		
	}
}
