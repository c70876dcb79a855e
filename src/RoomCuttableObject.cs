/*
 * Once at Start, passes the cuttable sprite's material a rectangle that treats the cut region's
 * position as its lower-left corner, and sizes that pack the region dimensions with the cuttable
 * texture's pixel size times 0.01.
 */
using UnityEngine;

public class RoomCuttableObject : MonoBehaviour
{
    public SpriteRenderer cuttableObject;
    public SpriteRenderer cutRegion;


    void Start()
    {
    	SpriteDimensions cutRegionSize = new SpriteDimensions(cutRegion.sprite);
    	Vector3 cutRegionPos = cutRegion.transform.position;
        cuttableObject.material.SetVector("_CutRect", new Vector4(cutRegionPos.x, cutRegionPos.y, 
                                                                    cutRegionPos.x + cutRegionSize.width, cutRegionPos.y + cutRegionSize.height));
        cuttableObject.material.SetVector("_Size", new Vector4(cutRegionSize.width, cutRegionSize.height, 0.01f * cuttableObject.sprite.texture.width, 0.01f * cuttableObject.sprite.texture.height)); 
    }


}
