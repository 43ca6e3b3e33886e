/*
 * Loads a tile map and its light records from binary files under the maps folder, places a fixed
 * set of actors and a flashlight, and finds routes between tiles. Load fills the static Width,
 * Height, tileFloor and tileWall grids, updates status fields a loading display can read, and
 * sizes the spVertex queue from the number of open cells. isBlocking and ShortestPath read those
 * grids and that queue afterwards, so Load must run first. ShortestPath searches outward from the
 * destination over eight neighbours, refuses diagonal moves that cut a wall corner, and returns
 * either every cell of the route or only the cells where it turns.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

public static class Map
{
    /// <summary>
    /// Cleared at the start of Load and set only after every actor and the flashlight exist, so
    /// code polling it never sees a half-built map as loaded.
    /// </summary>
    public static bool Loaded = false;
    public static string LoadingStatus = "";
    public static int LoadingPercent = 0;
    public static int LoadingPercentSoFar = 0;
    public static string FileName = "";
    public static int Width = 0;
    public static int Height = 0;

    /// <summary>
    /// Indexed [x, y] with 16-bit values; a wall value of 0 marks open ground, and any other value
    /// blocks both isBlocking and ShortestPath.
    /// </summary>
    public static int[,] tileWall, tileFloor;
    public static byte[] SaveTimeByte;

    /// <summary>
    /// One search node per open cell. dist is the summed move cost from the destination, steps the
    /// move count, previous the neighbour one step nearer the destination, dir the neighbour index
    /// used to arrive, set means queued and visited means expanded.
    /// </summary>
    private class MapSpot
    {
        public int x;
        public int y;
        public int dir;
        public double dist;
        public int steps;
        public bool visited;
        public bool set;
        public MapSpot previous;

        public MapSpot()
        {
        }

        public MapSpot(int newX, int newY)
        {
            this.x = newX;
            this.y = newY;
        }
    }

    private class Vertex
    {
        public int x;
        public int y;
        public double dist;
        public int steps;
        public Vertex previous;
        public bool visited;

        public Vertex(int newX, int newY, int newSteps, double newDist, Vertex newPrev)
        {
            this.x = newX;
            this.y = newY;
            this.steps = newSteps;
            this.dist = newDist;
            this.previous = newPrev;
        }
    }

    private static MapSpot[,] map = new MapSpot[Width, Height];
    /// <summary>
    /// Paired by index: entries 0 to 3 are the diagonal offsets and 4 to 7 the orthogonal ones, an
    /// order ShortestPath relies on through its c &lt; 4 tests.
    /// </summary>
    private static int[] spNeighbourX = new int[] { 1, -1, -1, 1, 1, 0, -1, 0 };
    private static int[] spNeighbourY = new int[] { 1, 1, -1, -1, 0, 1, 0, -1 };
    private static MapSpot[] spVertex;

    public static void Load(string file)
    {
        bool resetmap = false;

        Loaded = false;
        LoadingStatus = "Loading map data";
        LoadingPercent = 0;

        FileName = file;

        //tilemap
        byte[] buffer;
        // The floor file holds a header as long as the tag string, 16 bytes, 8 more bytes, two
        // size bytes, then the cell data; the header bytes are read only to move past them.
        FileStream objfilestream = new FileStream(Scene.AppPath + "maps/" + file + "_floor.map", FileMode.Open);
        buffer = new byte["VBTopDownGame_TileMap_".Length];
        objfilestream.Read(buffer, 0, buffer.Length);
        buffer = new byte[16];
        objfilestream.Read(buffer, 0, buffer.Length);
        byte[] temp = new byte[8];
        objfilestream.Read(temp, 0, temp.Length);
        buffer = new byte[2];
        objfilestream.Read(buffer, 0, buffer.Length);
        // Each dimension is a single byte, so a map can be at most 255 tiles wide and 255 tall.
        Width = buffer[0];
        Height = buffer[1];
        tileFloor = new int[Width, Height];
        tileWall = new int[Width, Height];
        // Four bytes per cell: a big-endian floor value followed by a big-endian wall value.
        buffer = new byte[Width * Height * 4];
        objfilestream.Read(buffer, 0, buffer.Length);
        for (int i = 0; i < Width * Height; i++)
        {
            // Cells are stored row by row; with Width 10, cell i = 23 lands at x = 3, y = 2.
            var x = i % Width;
            var y = i / Width;
            tileFloor[x, y] = buffer[i * 4 + 0] * 256 + buffer[i * 4 + 1];
            tileWall[x, y] = buffer[i * 4 + 2] * 256 + buffer[i * 4 + 3];
        }
        objfilestream.Close();

        LoadingStatus = "Loading objects";
        
        Light[] otherLights = { };
        int count = 0;

        // Light records: a tag-length header, a big-endian 16-bit record count, then per record a
        // name length, the ASCII name and 10 data bytes.
        objfilestream = new FileStream(Scene.AppPath + "maps/map_001_lights.map", FileMode.Open);
        buffer = new byte["VBTopDownGame_Lights_".Length];
        objfilestream.Read(buffer, 0, buffer.Length);
        buffer = new byte[2];
        objfilestream.Read(buffer, 0, buffer.Length);
        int loadcount = buffer[0] * 256 + buffer[1];
        string name = "";
        for (int i = 0; i < loadcount; i++)
        {
            //name
            buffer = new byte[2];
            // Only the second byte of the length pair is used, so a name is at most 255 bytes
            // long.
            objfilestream.Read(buffer, 0, buffer.Length);
            buffer = new byte[buffer[1]];
            objfilestream.Read(buffer, 0, buffer.Length);

            name = Encoding.ASCII.GetString(buffer);
            if (name == "light")
            {
                // The 10 light bytes are tile x and tile y (two big-endian bytes each), type, red,
                // green, blue and a big-endian radius.
                buffer = new byte[10];
                objfilestream.Read(buffer, 0, buffer.Length);
                if (buffer[4] == Light.TYPE_DINAMIC_NS || buffer[4] == Light.TYPE_STATIC_NS)
                {
                    Array.Resize(ref otherLights, count + 1);
                    otherLights[count] = new Light();
                    // A tile index becomes the pixel centre of a 16-pixel tile; tile 3 gives 3 *
                    // 16 + 8 = 56.
                    otherLights[count].x = (buffer[0] * 256 + buffer[1]) * 16 + 8;
                    otherLights[count].y = (buffer[2] * 256 + buffer[3]) * 16 + 8;
                    otherLights[count].type = buffer[4];
                    otherLights[count].r = buffer[5];
                    otherLights[count].g = buffer[6];
                    otherLights[count].b = buffer[7];
                    otherLights[count].Radius = buffer[8] * 256 + buffer[9];
                    count++;
                }
                else if (buffer[4] == Light.TYPE_STATIC)
                {
                    // Lights of type TYPE_STATIC go straight to Light.AddLight with the same pixel
                    // conversion, and their colour and radius are set on the returned light.
                    Light light = Light.AddLight((buffer[0] * 256 + buffer[1]) * 16 + 8, (buffer[2] * 256 + buffer[3]) * 16 + 8, buffer[4]);
                    light.r = buffer[5];
                    light.g = buffer[6];
                    light.b = buffer[7];
                    light.Radius = buffer[8] * 256 + buffer[9];
                }
            }
            else
            {
                // Any other name has its 10 data bytes skipped, so the records after it still read
                // from the right offsets.
                MessageBox.Show("Unknown object type!");
                objfilestream.Seek(10, SeekOrigin.Current);
            }
        }
        objfilestream.Close();

        int openCells;
        Gfx.CreateWorld(resetmap ? 100 : 1000);

        // Counts open cells (wall value 0). ShortestPath queues each open cell at most once, so
        // this count is the queue capacity it needs; the wall grid must not gain open cells after
        // Load.
        openCells = 0;
        for (var j = 0; j < Width; j++)
            for (var k = 0; k < Height; k++)
                if (tileWall[j, k] == 0)
                    openCells++;
        spVertex = new MapSpot[openCells];

        // Actor positions are pixel coordinates at tile centres, as with lights: 24 = 1 * 16 + 8
        // and 120 = 7 * 16 + 8.
        Scene.player = (Player)Actor.AddActor("player", 24, 120);

        Actor.AddActor("npc_troll", 936, 392);
        Actor.AddActor("npc_troll", 680, 360);
        Actor.AddActor("npc_troll", 520, 328);
        Actor.AddActor("npc_troll", 552, 328);
        Actor.AddActor("npc_troll", 744, 536);
        Actor.AddActor("npc_troll", 584, 536);
        Actor.AddActor("npc_troll", 1208, 424);
        Actor.AddActor("npc_troll", 1096, 504);

        Actor.AddActor("npc_zombie", 504, 184);
        Actor.AddActor("npc_zombie", 488, 200);
        Actor.AddActor("npc_zombie", 376, 200);
        Actor.AddActor("npc_zombie", 376, 184);

        Actor.AddActor("npc_zombie", 120, 696);
        Actor.AddActor("npc_zombie", 168, 696);
        Actor.AddActor("npc_zombie", 216, 696);
        Actor.AddActor("npc_zombie", 264, 696);
        Actor.AddActor("npc_zombie", 312, 696);
        Actor.AddActor("npc_zombie", 360, 696);
        Actor.AddActor("npc_zombie", 408, 696);
        Actor.AddActor("npc_zombie", 120, 760);
        Actor.AddActor("npc_zombie", 168, 760);
        Actor.AddActor("npc_zombie", 216, 760);
        Actor.AddActor("npc_zombie", 264, 760);
        Actor.AddActor("npc_zombie", 312, 760);
        Actor.AddActor("npc_zombie", 360, 760);
        Actor.AddActor("npc_zombie", 408, 760);

        Actor.AddActor("npc_zombie", 600, 744);
        Actor.AddActor("npc_zombie", 792, 728);
        Actor.AddActor("npc_zombie", 696, 952);
        Actor.AddActor("npc_zombie", 1192, 824);
        Actor.AddActor("npc_zombie", 792, 1128);
        Actor.AddActor("npc_zombie", 792, 1160);

        Actor.AddActor("npc_zombie", 712, 1224);
        Actor.AddActor("npc_zombie", 296, 1224);
        Actor.AddActor("npc_zombie", 376, 1240);
        Actor.AddActor("npc_zombie", 312, 824);
        Actor.AddActor("npc_zombie", 120, 536);

        Actor.AddActor("npc_troll", 952, 696);
        Actor.AddActor("npc_troll", 1192, 760);
        Actor.AddActor("npc_troll", 1144, 1064);

        Actor.AddActor("npc_nyancat", 72, 888);

        Actor.AddActor("npc_turret", 328, 536);
        Actor.AddActor("npc_turret", 392, 536);

        Actor.AddActor("npc_turret", 856, 872);
        Actor.AddActor("npc_turret", 904, 1032);

        Actor.AddActor("obj_barrel", 328, 88);
        Actor.AddActor("obj_barrel", 344, 88);
        Actor.AddActor("obj_barrel", 360, 88);
        Actor.AddActor("obj_barrel", 376, 88);
        Actor.AddActor("obj_barrel", 344, 104);
        Actor.AddActor("obj_barrel", 360, 104);

        Actor.AddActor("obj_barrel", 456, 136);

        Actor.AddActor("obj_barrel", 568, 168);
        Actor.AddActor("obj_barrel", 488, 168);
        Actor.AddActor("obj_barrel", 488, 184);

        Actor.AddActor("obj_barrel", 888, 488);
        Actor.AddActor("obj_barrel", 904, 488);

        Actor.AddActor("obj_barrel", 856, 296);

        Actor.AddActor("obj_barrel(exp)", 680, 216);

        Actor.AddActor("obj_barrel(exp)", 1048, 440);
        Actor.AddActor("obj_barrel(exp)", 1064, 440);
        Actor.AddActor("obj_barrel(exp)", 1064, 456);
        Actor.AddActor("obj_barrel(exp)", 1080, 456);
        Actor.AddActor("obj_barrel(exp)", 1096, 456);
        Actor.AddActor("obj_barrel(exp)", 456, 424);
        Actor.AddActor("obj_barrel(exp)", 456, 440);
        Actor.AddActor("obj_barrel(exp)", 584, 888);
        Actor.AddActor("obj_barrel(exp)", 568, 888);
        Actor.AddActor("obj_barrel(exp)", 568, 904);
        Actor.AddActor("obj_barrel(exp)", 552, 904);
        Actor.AddActor("obj_barrel(exp)", 536, 904);
        Actor.AddActor("obj_barrel(exp)", 520, 904);
        Actor.AddActor("obj_barrel(exp)", 504, 904);
        Actor.AddActor("obj_barrel(exp)", 488, 904);
        Actor.AddActor("obj_barrel(exp)", 472, 904);
        Actor.AddActor("obj_barrel(exp)", 456, 904);
        Actor.AddActor("obj_barrel(exp)", 456, 888);
        Actor.AddActor("obj_barrel(exp)", 456, 872);
        Actor.AddActor("obj_barrel(exp)", 456, 856);
        Actor.AddActor("obj_barrel(exp)", 456, 840);
        Actor.AddActor("obj_barrel(exp)", 472, 840);
        Actor.AddActor("obj_barrel(exp)", 488, 840);
        Actor.AddActor("obj_barrel(exp)", 504, 840);
        Actor.AddActor("obj_barrel(exp)", 520, 840);
        Actor.AddActor("obj_barrel(exp)", 536, 840);
        Actor.AddActor("obj_barrel", 520, 824);
        Actor.AddActor("obj_barrel", 536, 824);

        Actor.AddActor("obj_barrel(exp)", 888, 952);

        Actor.AddActor("obj_barrel(exp)", 1112, 888);
        Actor.AddActor("obj_barrel(exp)", 1144, 888);
        Actor.AddActor("obj_barrel(exp)", 1128, 888);
        Actor.AddActor("obj_barrel(exp)", 1128, 904);
        Actor.AddActor("obj_barrel(exp)", 1128, 920);
        Actor.AddActor("obj_barrel(exp)", 1128, 936);
        Actor.AddActor("obj_barrel(exp)", 1128, 952);
        Actor.AddActor("obj_barrel(exp)", 1128, 968);
        Actor.AddActor("obj_barrel(exp)", 1128, 984);

        Actor.AddActor("item_pickup(healthpack)", 728, 344);
        Actor.AddActor("item_pickup(healthpack)", 104, 568);
        Actor.AddActor("item_pickup(healthpack)", 120, 824);
        Actor.AddActor("item_pickup(healthpack)", 584, 1096);
        Actor.AddActor("item_pickup(healthpack)", 104, 584);
        Actor.AddActor("item_pickup(healthpack)", 328, 984);
        Actor.AddActor("item_pickup(healthpack)", 1144, 840);
        Actor.AddActor("item_pickup(healthpack)", 1160, 840);
        Actor.AddActor("item_pickup(healthpack)", 664, 120);

        Actor.AddActor("item_pickup(mg)", 728, 216);
        Actor.AddActor("item_pickup(mg)", 1256, 488);
        Actor.AddActor("item_pickup(mg)", 120, 568);
        Actor.AddActor("item_pickup(mg)", 136, 568);
        Actor.AddActor("item_pickup(mg)", 136, 824);
        Actor.AddActor("item_pickup(mg)", 1224, 776);
        Actor.AddActor("item_pickup(mg)", 808, 728);
        Actor.AddActor("item_pickup(mg)", 120, 584);
        Actor.AddActor("item_pickup(mg)", 136, 584);
        Actor.AddActor("item_pickup(mg)", 472, 1224);
        Actor.AddActor("item_pickup(mg)", 328, 968);
        Actor.AddActor("item_pickup(mg)", 312, 968);
        Actor.AddActor("item_pickup(mg)", 840, 744);
        Actor.AddActor("item_pickup(mg)", 56, 1096);

        Actor.AddActor("item_pickup(pistol)", 728, 200);
        Actor.AddActor("item_pickup(pistol)", 152, 568);
        Actor.AddActor("item_pickup(pistol)", 808, 712);
        Actor.AddActor("item_pickup(pistol)", 152, 824);
        Actor.AddActor("item_pickup(pistol)", 472, 1240);
        Actor.AddActor("item_pickup(pistol)", 696, 952);
        Actor.AddActor("item_pickup(pistol)", 808, 744);
        Actor.AddActor("item_pickup(pistol)", 152, 584);
        Actor.AddActor("item_pickup(pistol)", 168, 568);
        Actor.AddActor("item_pickup(pistol)", 568, 1096);
        Actor.AddActor("item_pickup(pistol)", 552, 1096);
        Actor.AddActor("item_pickup(pistol)", 536, 1096);
        Actor.AddActor("item_pickup(pistol)", 296, 968);
        Actor.AddActor("item_pickup(pistol)", 280, 968);
        Actor.AddActor("item_pickup(pistol)", 264, 968);
        Actor.AddActor("item_pickup(pistol)", 248, 968);

        Actor.AddActor("item_pickup(bomb)", 1128, 152);
        Actor.AddActor("item_pickup(bomb)", 1128, 136);
        Actor.AddActor("item_pickup(bomb)", 152, 600);
        Actor.AddActor("item_pickup(bomb)", 1208, 776);

        Scene.fl = new Flashlight(392, 120, 0);
        Scene.fl.SetLights(200, 0, 0);
        Scene.fl.SwitchTo(true);

        // Set last so Loaded turns true only once the grids, lights, actors and flashlight are all
        // in place.
        Loaded = true;
    }

    /// <summary>
    /// Cells outside the grid count as blocked, which lets callers probe neighbours of edge cells
    /// without bounds checks of their own.
    /// </summary>
    public static bool isBlocking(int x, int y)
    {
        if (x < 0 || y < 0 || x >= Width || y >= Height) return true;
        return tileWall[x, y] != 0;
    }

    public static Point[] ShortestPath(int sx, int sy, int dx, int dy, int max_steps = 0, bool step_by_step = false)
	{
            // A start equal to the destination, either end out of range, or either end on a wall
            // all return a one-point path holding just the start.
            if ((sx == dx && sy == dy) || (sx < 0 || sx >= Width || sy < 0 || sy >= Height) || (dx < 0 || dx >= Width || dy < 0 || dy >= Height) || isBlocking(sx, sy) || isBlocking(dx, dy))
                return new Point[] { new Point(sx, sy) };

            int x1, y1;
            double SQRT_2 = Math.Sqrt(2);
            int spVertices;
            MapSpot finish = null;
            bool foundpath;
            bool skip;
            double dist;
            int i, g, c;

            // A fresh local grid shadows the static map field on every call, so set, visited and
            // dist values never carry over from an earlier search.
            MapSpot[,] map = new MapSpot[Width, Height];

            spVertices = 0;

            for (int x = 0; x < Width; x++) // put in node objects where there is no wall
                for (int j = 0; j < Height; j++)
                    if (tileWall[x, j] == 0)
                    {
                        map[x, j] = new MapSpot(x, j);
                        spVertices++;
                    }

            dist = 0;
            finish = null;
            g = 1;

            // The search runs from the destination towards the start, so following previous links
            // from the start walks forward along the route.
            spVertex[0] = map[dx, dy];
            map[dx, dy].set = true;
            foundpath = false;

            skip = true;

            i = 0;
            // spVertex is used as a FIFO queue: i is the next cell to expand and g is one past the
            // last queued cell. Cells are expanded in the order they were queued.
            while (i < g && !foundpath)
            {
                // With max_steps above zero, cells more than that many moves from the destination
                // are marked visited but never expanded. A start that lies beyond the limit is
                // never matched, and the call returns the one-point result.
                if (max_steps == 0 || spVertex[i].steps <= max_steps)
                {
                    if (spVertex[i].x == sx && spVertex[i].y == sy)
                    {
                        foundpath = true;
                        finish = spVertex[i];
                        break;
                    }

                    c = 0;
                    while (c < 8)
                    {
                        x1 = spVertex[i].x + spNeighbourX[c];
                        y1 = spVertex[i].y + spNeighbourY[c];
                        // A cell that is not blocking is in range with wall value 0, so map[x1,
                        // y1] was created above and is never null here.
                        if (!isBlocking(x1, y1))
                        {
                            if (!map[x1, y1].visited)
                            {
                                skip = false;
                                // A diagonal step is allowed only if both orthogonal cells beside
                                // it are open; going from (5,5) to (6,6) needs (5,6) and (6,5)
                                // free.
                                if (c < 4)
                                {
                                    skip = isBlocking(spVertex[i].x, y1) || isBlocking(x1, spVertex[i].y);
                                }
                                if (!skip)
                                {
                                    // Diagonal steps cost √2 (about 1.414) and straight steps cost
                                    // 1, so dist is a path length measured in tiles.
                                    dist = spVertex[i].dist + (c < 4 ? SQRT_2 : 1);
                                    // An already queued, unexpanded cell takes the new cost, step
                                    // count, parent and direction when this route is cheaper, but
                                    // it is not queued again.
                                    if (map[x1, y1].set)
                                    {
                                        if (map[x1, y1].dist > dist)
                                        {
                                            map[x1, y1].dist = dist;
                                            map[x1, y1].steps = spVertex[i].steps + 1;
                                            map[x1, y1].previous = spVertex[i];
                                            map[x1, y1].dir = c;
                                        }
                                    }
                                    else
                                    {
                                        map[x1, y1].set = true;
                                        map[x1, y1].dist = dist;
                                        map[x1, y1].steps = spVertex[i].steps + 1;
                                        map[x1, y1].previous = spVertex[i];
                                        map[x1, y1].dir = c;

                                        // Only a first visit queues a cell, which keeps g within
                                        // the open-cell capacity set in Load.
                                        spVertex[g] = map[x1, y1];
                                        g++;
                                    }
                                }
                            }
                        }
                        c++;
                    }
                }

                spVertex[i].visited = true;
                i++;
            }

            if (foundpath && finish != null)
            {
                // steps + 1 slots hold every cell from the start to the destination, whose steps
                // value is 0.
                Point[] path = new Point[finish.steps + 1];
                int count = 0;
                
                if (step_by_step)
                {
                    // Walks previous links from the start until it reaches the destination,
                    // storing one point per cell.
                    while (finish.steps != 0)
                    {
                        path[count] = new Point(finish.x, finish.y);
                        count++;
                        finish = finish.previous;
                    }

                    path[count] = new Point(finish.x, finish.y);
                }
                else
                {
                    // A cell is kept when the move into it differs from the move leaving it, so
                    // the start (prev_dir -1) and every turn are kept. For start (0,0) and
                    // destination (3,0), each cell has dir 6, so only (0,0) is kept before the
                    // destination is appended.
                    int prev_dir = -1;
                    while (finish.steps != 0)
                    {
                        if (finish.dir != prev_dir)
                        {
                            path[count] = new Point(finish.x, finish.y);
                            count++;
                        }
                        prev_dir = finish.dir;
                        finish = finish.previous;
                    }

                    // Trims the unused slots, leaving room for the destination point added next.
                    Array.Resize(ref path, count + 1);
                    path[count] = new Point(finish.x, finish.y);
                }
                return path;
            }

            // When no path is found, the result has the same one-point shape as the early return,
            // so callers must compare the last point with the destination to tell arrival from
            // failure.
            return new Point[] {
                new Point(sx, sy)
            };
        }
}
