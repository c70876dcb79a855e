/*
 * Turns map-node template textures into TileMapNode objects made of rectangular rooms, corridors
 * and elevators, each paired with a horizontally mirrored copy. LoadNodes copies a texture's
 * pixels, then Parse visits a fixed grid of tall vertical tiles followed by a grid of wide
 * horizontal tiles. For each tile, ParseRoomsInNode measures same-coloured rectangles, FindDoors
 * links rooms whose side edges touch, and FindConnections records which rooms reach the tile
 * border at fixed probe points. Tiles holding rooms go into the vertical or horizontal list, which
 * GetNodeList and GetRandomNode filter by a per-slot connection pattern. The helpers share the
 * parse state kept in fields (pixels, processed flags, tile bounds, currentNode, mirrorNode), so
 * they only work inside a Parse pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapNodeLoader : MonoBehaviour
{
    /// <summary>
    /// World units per texture pixel. Room and door rectangles convert with it when their
    /// coordinates are set, so it must be set through SetPixelSizeInWorldUnits before nodes are
    /// loaded.
    /// </summary>
    private static float unitsPerPixel = 1.0f;

    /// <summary>
    /// Tile side length, corridor thickness and gap between tiles, all in texture pixels.
    /// </summary>
    public int tileSize = 20;
    public int corridorSize = 2;
    public int tilePadding = 3;

    /// <summary>
    /// Grid sizes: vertical tiles are tileSize wide and 2 * tileSize tall; horizontal tiles are 2 *
    /// tileSize wide and tileSize tall.
    /// </summary>
    public int verticalTilesX = 16;
    public int verticalTilesY = 4;
    public int horizTilesX = 8;
    public int horizTilesY = 8;

    private Texture2D nodeTexture;
    /// <summary>
    /// Copy of the current texture's pixels, indexed y * texWidth + x with row 0 at the bottom as
    /// returned by GetPixels32.
    /// </summary>
    private Color32[] pixels;
    /// <summary>
    /// Marks pixels already assigned to a room or scanned, so each rectangle is measured only once;
    /// reset for every texture.
    /// </summary>
    private bool[,] processed;
    private int texWidth;
    private int texHeight;

    private List<TileMapNode> vertNodes;
    public List<TileMapNode> vertical
    {
        get { return vertNodes; }
    }
    private List<TileMapNode> horizNodes;
    public List<TileMapNode> horizontal
    {
        get { return horizNodes; }
    }

    /// <summary>
    /// Node being filled and its mirror, valid only during Parse; they are cleared to null
    /// afterwards.
    /// </summary>
    private TileMapNode currentNode;
    private TileMapNode mirrorNode;

    /// <summary>
    /// Exclusive upper bounds of the current tile in sheet pixels; with baseX and baseY they clip
    /// every measurement to the tile.
    /// </summary>
    private int xMax;
    private int yMax;

    private int baseX;
    private int baseY;

    public static float pixelUnits
    {
        get { return unitsPerPixel; }
    }

    static MapNodeLoader myInstance;
    public static MapNodeLoader instance { get { return myInstance; } }

    /// <summary>
    /// The last MapNodeLoader to wake becomes the static instance that TileMapNode reads tileSize
    /// from.
    /// </summary>
    void Awake()
    {
        myInstance = this;
    }

    /// <summary>
    /// Each texture appends its nodes to the same vertical and horizontal lists.
    /// </summary>
    public void LoadNodes(Texture2D[] textureArray)
    {
        for (int i = 0; i < textureArray.Length; i++)
            LoadNodes(textureArray[i]);
    }

    public void LoadNodes(Texture2D mapTexture)
    {
        nodeTexture = mapTexture;
        if (vertNodes == null) vertNodes = new List<TileMapNode>();
        if (horizNodes == null) horizNodes = new List<TileMapNode>();

        pixels = nodeTexture.GetPixels32();
        texWidth = nodeTexture.width;
        texHeight = nodeTexture.height;
        processed = new bool[texWidth, texHeight];

        Parse();
    }

    /// <summary>
    /// Debug view of the first horizontal node: one coloured cube per room sized to its rectangle
    /// and one black cube per door; debugCubeCreated stops a door shared by two rooms from being
    /// drawn twice.
    /// </summary>
    void InstantiateNodesLol()
    {
        TileMapNode node = horizNodes[0];
        foreach (TileMapRoom room in node.rooms)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.position = new Vector3(room.x + room.w * 0.5f, room.y + room.h * 0.5f, 0);
            go.transform.localScale = new Vector3(room.w, room.h, 1);

            switch (room.type)
            {
                case TileMapRoomType.room:
                    go.name = string.Format("{0} Room {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = (room.hasStairs ? Color.cyan : Color.green);
                    break;
                case TileMapRoomType.corridor:
                    go.name = string.Format("{0} Corridor {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.blue;
                    break;
                case TileMapRoomType.elevator:
                    go.name = string.Format("{0} Elevator {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.red;
                    break;
                case TileMapRoomType.entrance:
                    go.name = string.Format("{0} Entrance {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.yellow;
                    break;
                case TileMapRoomType.shipBridge:
                    go.name = string.Format("{0} Ship Bridge {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.white;
                    break;
                case TileMapRoomType.shipEngine:
                    go.name = string.Format("{0} Ship Engine Room {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.cyan;
                    break;
                case TileMapRoomType.shipCantina:
                    go.name = string.Format("{0} Ship Cantina {1} {2} {3} {4}", room.id, room.x, room.y, room.w, room.h);
                    go.renderer.material.color = Color.magenta;
                    break;
            }

            foreach (TileMapDoor door in room.doors)
            {
                if (door.debugCubeCreated) continue;
                door.debugCubeCreated = true;

                GameObject go2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
                go2.transform.position = new Vector3(door.x, door.y + 0.375f, -1);
                go2.transform.localScale = new Vector3(0.3f, 0.75f, 1);
                go2.name = string.Format("Door {0}-{1}", door.rooms[0].id, door.rooms[1].id);
                go2.renderer.material.color = Color.black;
            }
        }
    }

    void Parse()
    {
        // horizLeft is the sheet height taken by the vertical tile rows, so horizontal tiles start
        // above them. With the defaults (20, 3, 4 rows) it is 4 * 43 = 172.
        float tileFullSize = tileSize + tilePadding;
        int horizLeft = verticalTilesY * (2 * tileSize + tilePadding);

        for (int sy = 0; sy < verticalTilesY; sy++)
        {
            for (int sx = 0; sx < verticalTilesX; sx++)
            {
                currentNode = new TileMapNode(true, nodeTexture.name);
                currentNode.sheetX = sx + 1;
                currentNode.sheetY = sy + 1;
                mirrorNode = new TileMapNode(true, nodeTexture.name);
                mirrorNode.sheetX = sx + 1;
                mirrorNode.sheetY = sy + 1;

                // With the defaults, vertical tile (sx, sy) covers x from 3 + 23 * sx and y from 3
                // + 43 * sy, a 20 by 40 pixel area.
                baseX = tilePadding + sx * (int)tileFullSize;
                baseY = tilePadding + sy * (2 * tileSize + tilePadding);
                xMax = baseX + tileSize;
                yMax = baseY + 2 * tileSize;

                ParseRoomsInNode();
                // Only tiles with at least one room are kept. The mirror is flipped before doors
                // and connections are computed, so its doors and border slots follow the flipped
                // layout.
                if (currentNode.rooms.Count != 0)
                {
                    mirrorNode.Mirror();
                    FindDoors(currentNode);
                    FindDoors(mirrorNode);
                    FindConnections(currentNode, true);
                    FindConnections(mirrorNode, true);
                    vertNodes.Add(currentNode);
                    vertNodes.Add(mirrorNode);
                }
            }
        }
        for (int sy = 0; sy < horizTilesY; sy++)
        {
            for (int sx = 0; sx < horizTilesX; sx++)
            {
                currentNode = new TileMapNode(false, nodeTexture.name);
                currentNode.sheetX = sx + 1;
                currentNode.sheetY = sy + 1;
                mirrorNode = new TileMapNode(false, nodeTexture.name);
                mirrorNode.sheetX = sx + 1;
                mirrorNode.sheetY = sy + 1;

                // With the defaults, horizontal tile (sx, sy) covers x from 3 + 43 * sx and y from
                // 175 + 23 * sy, a 40 by 20 pixel area.
                baseX = tilePadding + sx * (2 * tileSize + tilePadding);
                baseY = tilePadding + sy * (int)tileFullSize + horizLeft;
                xMax = baseX + 2 * tileSize;
                yMax = baseY + tileSize;

                ParseRoomsInNode();
                if (currentNode.rooms.Count != 0)
                {
                    mirrorNode.Mirror();
                    FindDoors(currentNode);
                    FindDoors(mirrorNode);
                    FindConnections(currentNode, false);
                    FindConnections(mirrorNode, false);
                    horizNodes.Add(currentNode);
                    horizNodes.Add(mirrorNode);
                }
            }
        }

        currentNode = null;
        mirrorNode = null;
    }

    /// <summary>
    /// Scans the tile row by row from the bottom-left, so the first unprocessed pixel of a
    /// rectangle is its lower-left corner. That corner's colour type selects how the rectangle is
    /// measured; unrecognised colours are only marked processed.
    /// </summary>
    void ParseRoomsInNode()
    {
        for (var y = baseY; y < yMax; y++)
        {
            for (var x = baseX; x < xMax; x++)
            {
                if (processed[x, y])
                {
                    continue;
                }

                TileMapRoomType type = GetTileType(x, y);
                switch (type)
                {
                    case TileMapRoomType.corridor:
                        ParseCorridor(x, y);
                        break;
                    case TileMapRoomType.elevator:
                        ParseElevator(x, y);
                        break;
                    case TileMapRoomType.empty:
                    case TileMapRoomType.numTypes:
                        break;
                    case TileMapRoomType.room:
                    case TileMapRoomType.entrance:
                    case TileMapRoomType.shipBridge:
                    case TileMapRoomType.shipEngine:
                    case TileMapRoomType.shipCantina:
                    default:
                        ParseRoom(x, y, type);
                        break;
                }

                processed[x, y] = true;
            }
        }
    }

    /// <summary>
    /// Measures a rectangle from its lower-left corner: width along the bottom row and height along
    /// the left column while the RGB matches the corner pixel, each capped by the given limit (255
    /// when negative) and by the tile bounds. Example: a corridor run of 15 pixels with
    /// corridorSize 2 gives w 15 and h at most 2. The room stores tile-local coordinates, while x
    /// and y here are sheet coordinates.
    /// </summary>
    void Parse(TileMapRoom room, int x, int y, int width = -1, int height = -1)
    {
        Color32 type = pixels[(y * texWidth) + x];
        width = width < 0 ? 255 : width;
        height = height < 0 ? 255 : height;

        int xx = x + 1;
        int yy = y + 1;

        int maxXX = (xMax < (x + width)) ? xMax : (x + width);
        int maxYY = (yMax < (y + height)) ? yMax : (y + height);

        while (xx < maxXX)
        {
            bool isTileColour = IsPixelColour(xx, y, ref type);
            if (!isTileColour) break;
            xx++;
        }
        while (yy < maxYY)
        {
            bool isTileColour = IsPixelColour(x, yy, ref type);
            if (!isTileColour) break;
            yy++;
        }

        // mark all pixels in the area as processed
        for (var yIt = y; yIt < yy; yIt++)
        {
            for (var xIt = x; xIt < xx; xIt++)
            {
                processed[xIt, yIt] = true;
            }
        }

        room.w = xx - x;
        room.h = yy - y;

        currentNode.rooms.Add(room);
        currentNode.roomCount++;

        // The mirror receives its own copy with an empty door list; its x is flipped later by
        // Mirror.
        mirrorNode.rooms.Add(new TileMapRoom(room));
        mirrorNode.roomCount++;
    }

    /// <summary>
    /// Alpha is ignored; col is only read.
    /// </summary>
    bool IsPixelColour(int x, int y, ref Color32 col)
    {
        Color32 c = pixels[(y * texWidth) + x];
        return c.r == col.r && c.g == col.g && c.b == col.b;
    }

    /// <summary>
    /// Converts sheet pixels to tile-local coordinates before creating the room.
    /// </summary>
    void ParseRoom(int x, int y, TileMapRoomType type = TileMapRoomType.room)
    {
        int newX = x - baseX;
        int newY = y - baseY;
        var room = TileMapRoom.CreateRoom(newX, newY, type);

        Parse(room, x, y);
    }

    void ParseCorridor(int x, int y)
    {
        int newX = x - baseX;
        int newY = y - baseY;
        var room = TileMapRoom.CreateCorridor(newX, newY);

        // Corridors are limited to corridorSize in height; elevators below are limited to
        // corridorSize in width.
        Parse(room, x, y, -1, corridorSize);
    }

    void ParseElevator(int x, int y)
    {
        int newX = x - baseX;
        int newY = y - baseY;
        var room = TileMapRoom.CreateElevator(newX, newY);

        Parse(room, x, y, corridorSize);
    }

    /// <summary>
    /// Visits every ordered pair, and DoorExists stops the reverse pair from adding a second door.
    /// </summary>
    void FindDoors(TileMapNode node)
    {
        foreach (var room in node.rooms)
        {
            foreach (var room2 in node.rooms)
            {
                if (room == room2)
                    continue;

                TestForDoor(room, room2);
            }
        }
    }

    void TestForDoor(TileMapRoom room1, TileMapRoom room2)
    {
        if (DoorExists(room1, room2))
            return;

        // Rooms must overlap vertically; rooms that merely touch at a top or bottom edge get no
        // door.
        if (room2.y >= (room1.y + room1.h) || (room2.y + room2.h) <= room1.y)
            return;

        TileMapDoor door = null;
        // A door needs the side edges to meet exactly. It sits on the shared edge at the higher of
        // the two bottoms, and the lower room, unless it is an elevator, is marked as having
        // stairs. Example: room1 at y 0 and room2 at y 4 give a door at y 4 and stairs in room1;
        // equal bottoms mark neither room.
        if (room1.x == (room2.x + room2.w))
        {
            door = new TileMapDoor(room1, room2, room1.x, Mathf.Max(room1.y, room2.y));
            if (room2.y < room1.y && room2.type != TileMapRoomType.elevator)
                room2.hasStairs = true;
            else if (room2.y > room1.y && room1.type != TileMapRoomType.elevator)
                room1.hasStairs = true;
        }
        else if ((room1.x + room1.w) == room2.x)
        {
            door = new TileMapDoor(room1, room2, (room1.x + room1.w), Mathf.Max(room1.y, room2.y));
            if (room2.y < room1.y && room2.type != TileMapRoomType.elevator)
                room2.hasStairs = true;
            else if (room2.y > room1.y && room1.type != TileMapRoomType.elevator)
                room1.hasStairs = true;
        }

        if (door != null)
        {
            // One door object is shared by both rooms' door lists.
            room1.doors.Add(door);
            room2.doors.Add(door);
        }
    }

    bool DoorExists(TileMapRoom room1, TileMapRoom room2)
    {
        foreach (TileMapDoor door in room1.doors)
        {
            if (door.rooms[0] == room2 || door.rooms[1] == room2)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Stores the room in the slot, null included, and only warns when a top or bottom slot does
    /// not hold an elevator or a side slot does not hold a corridor.
    /// </summary>
    void SetVertConnectionRoom(TileMapNode node, int connection, TileMapRoom room)
    {
        node.connections[connection] = room;
        if (room == null)
            return;

        switch (connection)
        {
            case TileMapConnectionType.vertTop:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("vertTop room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.vertBottom:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("vertBottom room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.vertLeftUpper:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("vertLeftUpper room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.vertLeftLower:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("vertLeftLower room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.vertRightUpper:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("vertRightUpper room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.vertRightLower:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("vertRightLower room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
        }
    }
    /// <summary>
    /// Horizontal counterpart: left and right slots expect corridors, top and bottom slots expect
    /// elevators.
    /// </summary>
    void SetHorizConnectionRoom(TileMapNode node, int connection, TileMapRoom room)
    {
        node.connections[connection] = room;
        if (room == null)
            return;

        switch (connection)
        {
            case TileMapConnectionType.horizRight:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("horizRight room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.horizLeft:
                if (room.type != TileMapRoomType.corridor)
                    Debug.LogWarning("horizLeft room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.horizTopRight:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("horizTopRight room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.horizTopLeft:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("horizTopLeft room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.horizBottomRight:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("horizBottomRight room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
            case TileMapConnectionType.horizBottomLeft:
                if (room.type != TileMapRoomType.elevator)
                    Debug.LogWarning("horizBottomLeft room type is " + room.type + ", (" + node.sheetX + ", " + node.sheetY + ")");
                break;
        }
    }
    /// <summary>
    /// Probes tile-local points on the border. With tileSize 20 and corridorSize 2, point is 10 and
    /// cPoint 1, so a vertical tile probes (9,40) top, (9,0) bottom, (0,29) and (0,10) left,
    /// (20,29) and (20,10) right. A horizontal tile probes (40,9) right, (0,9) left, (29,20) and
    /// (9,20) top, (29,0) and (9,0) bottom. On a mirror node the flipped rooms make the left probes
    /// find what was on the right.
    /// </summary>
    void FindConnections(TileMapNode node, bool vertical)
    {
        int x = 0;
        int y = 0;
        int point = Mathf.FloorToInt(tileSize / 2);
        int cPoint = Mathf.FloorToInt(corridorSize / 2);
        if (vertical)
        {
            SetVertConnectionRoom(node, TileMapConnectionType.vertTop, FindRoomAt(node, x + point - cPoint, y + 2 * tileSize)); //Top
            SetVertConnectionRoom(node, TileMapConnectionType.vertBottom, FindRoomAt(node, x + point - cPoint, y)); //Bottom

            SetVertConnectionRoom(node, TileMapConnectionType.vertLeftUpper, FindRoomAt(node, x, y + 3 * point - cPoint)); //Left Upper
            SetVertConnectionRoom(node, TileMapConnectionType.vertLeftLower, FindRoomAt(node, x, y + point - cPoint + 1)); //Left Lower

            SetVertConnectionRoom(node, TileMapConnectionType.vertRightUpper, FindRoomAt(node, x + tileSize, y + 3 * point - cPoint)); //Right Upper
            SetVertConnectionRoom(node, TileMapConnectionType.vertRightLower, FindRoomAt(node, x + tileSize, y + point - cPoint + 1)); //Right Lower
        }
        else
        {
            SetHorizConnectionRoom(node, TileMapConnectionType.horizRight, FindRoomAt(node, x + 2 * tileSize, y + point - cPoint)); //Right
            SetHorizConnectionRoom(node, TileMapConnectionType.horizLeft, FindRoomAt(node, x, y + point - cPoint)); //Left

            SetHorizConnectionRoom(node, TileMapConnectionType.horizTopRight, FindRoomAt(node, x + 3 * point - cPoint, y + tileSize)); //Top Right
            SetHorizConnectionRoom(node, TileMapConnectionType.horizTopLeft, FindRoomAt(node, x + point - cPoint, y + tileSize)); //Top Left

            SetHorizConnectionRoom(node, TileMapConnectionType.horizBottomRight, FindRoomAt(node, x + 3 * point - cPoint, y)); //Bottom Right
            SetHorizConnectionRoom(node, TileMapConnectionType.horizBottomLeft, FindRoomAt(node, x + point - cPoint, y)); //Bottom Left
        }

        // Each found room learns its slot index; a room found in two slots keeps the later index,
        // though connectionCount counts both.
        for (int i = 0; i < TileMapConnectionType.numConnections; i++)
        {
            var room = node.connections[i];
            if (room != null)
            {
                room.connection = i;
                node.connectionCount++;
            }
        }
    }

    /// <summary>
    /// Bounds are inclusive, so a room whose edge lies on the border line is found; on overlap the
    /// first room in the list wins.
    /// </summary>
    TileMapRoom FindRoomAt(TileMapNode node, int x, int y)
    {
        foreach (TileMapRoom room in node.rooms)
        {
            if (x >= room.x && x <= (room.x + room.w) && y >= room.y && y <= (room.y + room.h))
                return room;
        }
        return null;
    }

    /// <summary>
    /// Compares RGB only against the colour table in order; the first match wins, and no match
    /// gives empty.
    /// </summary>
    TileMapRoomType GetTileType(int x, int y)
    {
        Color32 type = pixels[(y * texWidth) + x];
        for (int i = 0; i < MonoSingleton<MapNodeColors>.instance.colors.Length; i++)
        {
            Color32 c = MonoSingleton<MapNodeColors>.instance.colors[i].color;
            if (type.r == c.r && type.g == c.g && type.b == c.b)
                return MonoSingleton<MapNodeColors>.instance.colors[i].type;
        }
        return TileMapRoomType.empty;
    }
    public void SetPixelSizeInWorldUnits(float worldUnitsPerPixel)
    {
        unitsPerPixel = worldUnitsPerPixel;
    }

    /// <summary>
    /// Each condition applies to the slot with the same index, so the array needs at least
    /// numConnections entries; dontCare slots always pass.
    /// </summary>
    bool ConnectionMatches(TileMapRoom[] connections, TileMapNodeCondition[] c)
    {
        for (int i = 0; i < TileMapConnectionType.numConnections; i++)
        {
            if (c[i] == TileMapNodeCondition.dontCare) continue;
            if (c[i] == TileMapNodeCondition.connection && connections[i] == null) return false;
            if (c[i] == TileMapNodeCondition.noConnection && connections[i] != null) return false;
        }
        return true;
    }

    /// <summary>
    /// Searches the vertical or horizontal list; the warning prints the six conditions when nothing
    /// matches.
    /// </summary>
    public List<TileMapNode> GetNodeList(bool vertical, TileMapNodeCondition[] conditions)
    {
        List<TileMapNode> list = new List<TileMapNode>();
        List<TileMapNode> aList = vertical ? vertNodes : horizNodes;
        foreach (TileMapNode node in aList)
        {
            if (ConnectionMatches(node.connections, conditions))
                list.Add(node);
        }
        if (list.Count == 0) Debug.LogWarning("No matching nodes found! (" + conditions[0] + ", " + conditions[1] + ", " + conditions[2] + ", " + conditions[3] + ", " + conditions[4] + ", " + conditions[5] + ")");
        return list;
    }

    /// <summary>
    /// Null when no node matches; otherwise a uniform pick from the matches.
    /// </summary>
    public TileMapNode GetRandomNode(bool vertical, TileMapNodeCondition[] conditions)
    {
        List<TileMapNode> list = GetNodeList(vertical, conditions);

        if (list.Count == 0) return null;

        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public TileMapNode GetHorizontalNode(int index)
    {
        // Index past the end of the list gives null.
        if (index < horizNodes.Count) return horizNodes[index];
        return null;
    }

    public void SetDebugTrace(string mapName, int textureID)
    {
    }
}
