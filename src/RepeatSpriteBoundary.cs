/*
 * Fills the area of this object's sprite with a grid of copies, then disables the original
 * renderer. RepeatBoundary works out a tile size from the sprite's world bounds and the optional
 * gridX and gridY counts. It clones a temporary template carrying the same sprite once per cell as
 * a child, then destroys the template. A static counter, bumped once per call, prefixes the names
 * of that call's children.
 */
using UnityEngine;

/// <summary>
/// Spawns a bunch of copies of the sprite to fill the affected area, then hides the original sprite.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class RepeatSpriteBoundary : MonoBehaviour
{
    private static int id = 0;
    public float gridX;
    public float gridY;
    private SpriteRenderer sprite;

    public void RepeatBoundary()
    {
        sprite = GetComponent<SpriteRenderer>();
        Vector2 spriteGridObject = new Vector2(sprite.bounds.size.x / transform.localScale.x, sprite.bounds.size.y/transform.localScale.y);
        Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
        // A zero count keeps scale 1 on that axis; otherwise the width splits into gridX tiles.
        // For example, bounds width 4 at localScale.x 2 with gridX 4 gives tiles 1 wide and
        // scale.x 1 / 2 = 0.5.
        if(gridX!=0.0f)
        {
            float targetGridSizeX = sprite.bounds.size.x / gridX;
            scale.x = targetGridSizeX/spriteGridObject.x;
            spriteGridObject.x = targetGridSizeX;
        }
        
        if (gridY != 0.0f)
        {
            float targetGridSizeY = sprite.bounds.size.y / gridY;
            
            scale.y = targetGridSizeY/spriteGridObject.y;
            spriteGridObject.y = targetGridSizeY;
        }
        
        GameObject tempObj =new GameObject();
        SpriteRenderer tempObjSprite = tempObj.AddComponent<SpriteRenderer>();
        tempObj.transform.position = transform.position;
        tempObjSprite.sprite = sprite.sprite;
        GameObject node;
        float height = sprite.bounds.size.y;
        float length = sprite.bounds.size.x;
        // Rows start on the bottom edge and overshoot the top: height 4 with tile height 1 gives a
        // limit of 5.55 and rows at 0 to 4.
        for (float i = 0; i < height + 1.55f*spriteGridObject.y; i += spriteGridObject.y)
        {
            if (i + spriteGridObject.y > height + 1.55f * spriteGridObject.y)
                break;
            
            for (float j = spriteGridObject.x / 2.0f; j < length + spriteGridObject.x/2.0f; j += spriteGridObject.x)
            {
                node = Instantiate(tempObj) as GameObject;
                node.transform.position = sprite.bounds.min + new Vector3(j, i, 0);
                node.transform.localScale = scale;
                node.transform.parent = transform;
                node.transform.localPosition = new Vector3(node.transform.localPosition.x, node.transform.localPosition.y, 0.0f);
                node.name = (id + " childi");
            }
        }
        id += 1;
        Destroy(tempObj);
        tempObj = null;
        sprite.enabled = false;

        
       
    }
}
