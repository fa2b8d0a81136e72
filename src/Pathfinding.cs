using System.Collections.Generic;
using UnityEngine;

public static class Pathfinding
{
    private static bool[,] walkableTiles; // Can humans walk here?
    private static float[,] walkableTileDeterrent; // deter humans from pathing here
    /// <summary>
    /// Both grids are square, MapWidth by MapWidth, and indexed [x, y] by rounded world position.
    /// </summary>
    public static int MapWidth = 100;

    /// <summary>
    /// Currently, the map is 100 squares
    /// </summary>
    public static void SetupTileGrid()
    {
        walkableTiles = new bool[MapWidth, MapWidth];
        walkableTileDeterrent = new float[MapWidth, MapWidth];
        GameObject[] blocks = GameObject.FindGameObjectsWithTag("Obstacle");
        GameObject[] paved = GameObject.FindGameObjectsWithTag("Paved");

        // Should all be walkable at the beginning
        for (int i = 0; i < MapWidth; i++)
        {
            for (int j = 0; j < MapWidth; j++)
            {
                walkableTiles[i, j] = true;
                // Paved tiles get a cost of 1 against the default of 10. GetPathTo charges a step onto
                // a tile its cost, unless the caller ignores the preference.
                walkableTileDeterrent[i, j] = 10; // make this higher so humans prefer to walk on already paved tiles
            }
        }

        // Place blocks in the tiles they would obstruct
        for (int i = 0; i < blocks.Length; i++)
        {
            Vector2 block = new Vector2(Mathf.Round(blocks[i].transform.position.x), Mathf.Round(blocks[i].transform.position.y));
            if (block.x >= 0 && block.x < MapWidth && block.y >= 0 && block.y < MapWidth)
                walkableTiles[(int)block.x, (int)block.y] = false;
        }

        // Now to make the paved walkways lower cost
        for (int i = 0; i < paved.Length; i++)
        {
            Vector2 pavedTile = new Vector2(Mathf.Round(paved[i].transform.position.x), Mathf.Round(paved[i].transform.position.y));
            if (pavedTile.x >= 0 && pavedTile.x < MapWidth && pavedTile.y >= 0 && pavedTile.y < MapWidth)
                walkableTileDeterrent[(int)pavedTile.x, (int)pavedTile.y] = 1;
        }
    }

    private static Vector2 GetBest(int[,] Dist, Vector2 p)
    {
        List<Vector2> list = GetNeighbors(p);

        int minimum = 10000;
        Vector2 best = Vector2.zero;
        foreach (Vector2 v in list)
        {
            if (Dist[(int)v.x, (int)v.y] != 0 && Dist[(int)v.x, (int)v.y] < minimum)
            {
                minimum = Dist[(int)v.x, (int)v.y];
                best = v;
            }
        }
        return best;
    }

    /// <summary>
    /// This finds walkable four-way neighbours within the grid and is used for the flood fill.
    /// </summary>
    private static List<Vector2> GetWalkableNeighbors(Vector2 pos)
    {
        List<Vector2> list = new List<Vector2>();

        if (pos.x > 0 && walkableTiles[(int)pos.x - 1, (int)pos.y]) list.Add(new Vector2(pos.x - 1, pos.y));
        if (pos.y > 0 && walkableTiles[(int)pos.x, (int)pos.y - 1]) list.Add(new Vector2(pos.x, pos.y - 1));
        if (pos.x < MapWidth - 1 && walkableTiles[(int)pos.x + 1, (int)pos.y]) list.Add(new Vector2(pos.x + 1, pos.y));
        if (pos.y < MapWidth - 1 && walkableTiles[(int)pos.x, (int)pos.y + 1]) list.Add(new Vector2(pos.x, pos.y + 1));
        return list;
    }

    private static List<Vector2> GetNeighbors(Vector2 p)
    {
        List<Vector2> list = new List<Vector2>();

        if (p.x > 1) list.Add(new Vector2(p.x - 1, p.y));
        if (p.x < MapWidth - 1) list.Add(new Vector2(p.x + 1, p.y));
        if (p.y > 1) list.Add(new Vector2(p.x, p.y - 1));
        if (p.y < MapWidth - 1) list.Add(new Vector2(p.x, p.y + 1));
        return list;
    }

    private static int Manhattan(Vector2 start, Vector2 end)
    {
        return (int)(Mathf.Abs(start.x - end.x) + Mathf.Abs(start.y - end.y));
    }

    /// <summary>
    /// The search floods outward from Destination, then steps from Start down to lower values. It
    /// returns null when the start and destination are the same, or when Start cannot be reached.
    /// </summary>
    public static Vector2[] GetPathTo(Vector2 Destination, Vector2 Start, bool ignorePreference = false, int loopMax = 200)
    {
        if (Start == Destination) return null;

        List<Vector2> path = new List<Vector2>();

        // create grid, and set all tiles to float.MaxValue (equivalent to infinity)
        float[,] Grid = new float[MapWidth, MapWidth];
        int destx = (int)Destination.x, desty = (int)Destination.y;
        int startx = (int)Start.x, starty = (int)Start.y;
        for (int i = 0; i < MapWidth; i++)
            for (int j = 0; j < MapWidth; j++)
                Grid[i, j] = float.MaxValue;

        // Initializing values used in loop below
        int gridx = 0, gridy = 0; // represent coordinates of current position in grid

        // Set distance at destination to zero and add to list
        List<Vector2> list = new List<Vector2>();
        list.Add(Destination);
        Grid[destx, desty] = 0;

        // Flooding the grid with values
        while (!list.Contains(Start))
        {
            if (list.Count == 0) return null; // Start cannot be reached
            // Taking current position and removing it from list
            Vector2 current = list[0];
            list.RemoveAt(0);

            // Getting this node's neighbors
            List<Vector2> neighbors = GetWalkableNeighbors(current);

            // Updating the grid values around this node
            foreach (Vector2 n in neighbors)
            {
                // Setting the value of each neighbor: a step costs the tile's deterrent, or 1 when ignoring the preference
                float value = Grid[(int)current.x, (int)current.y] + (ignorePreference ? 1 : walkableTileDeterrent[(int)n.x, (int)n.y]);
                // Neighbours whose cost drops are queued again if they are not already waiting.
                // List.Contains makes each check linear.
                if (Grid[(int)n.x, (int)n.y] > value)
                {
                    Grid[(int)n.x, (int)n.y] = value;
                    if(!list.Contains(n)) list.Add(n);
                }
            }
        }
        // Now the Grid is populated with path values we can use gradient descent to
        // find the shortest path back to where it wants to go.
        // Reset these values so we can walk from Start back to end.
        gridx = startx;
        gridy = starty;

        for (int i = 0; i < loopMax; i++)
        {
            int newx = gridx, newy = gridy;
            float min = Grid[gridx, gridy];
            // Each step goes to the lowest neighbour, ending on the destination cell, whose value is zero.
            if (gridx < MapWidth - 1 && Grid[gridx + 1, gridy] < min)
            {
                min = Grid[gridx + 1, gridy];
                newx = gridx + 1;
                newy = gridy;
            }
            if (gridx > 0 && Grid[gridx - 1, gridy] < min)
            {
                min = Grid[gridx - 1, gridy];
                newx = gridx - 1;
                newy = gridy;
            }
            if (gridy < MapWidth - 1 && Grid[gridx, gridy + 1] < min)
            {
                min = Grid[gridx, gridy + 1];
                newx = gridx;
                newy = gridy + 1;
            }
            if (gridy > 0 && Grid[gridx, gridy - 1] < min)
            {
                min = Grid[gridx, gridy - 1];
                newx = gridx;
                newy = gridy - 1;
            }
            gridx = newx;
            gridy = newy;
            path.Add(new Vector2(gridx, gridy));

            if (gridx == destx && gridy == desty) break; // Found path
        }

        // At most loopMax points are returned, 200 by default, so very long routes are cut off.
        return path.ToArray(); // Return found path
    }

    private static Vector2 FindNextPoint(float[,] Grid, Vector2 pos)
    {
        // Initializing values used in loop below
        float current = float.MaxValue; // tracks minimul value found
        Vector2 point = new Vector2(); // tracks correct next node for path

        // bound-checking to make sure it doesn't walk off the grid
        if (pos.x >= 0 && Grid[(int)pos.x - 1, (int)pos.y] < current)
        {
            current = Grid[(int)pos.x - 1, (int)pos.y]; // keep track of lowest min values
            point = new Vector2(pos.x - 1, pos.y); // record the best point
        }

        // bound-checking to make sure it doesn't walk off the grid
        if (pos.x < MapWidth && Grid[(int)pos.x + 1, (int)pos.y] < current)
        {
            current = Grid[(int)pos.x + 1, (int)pos.y];
            point = new Vector2(pos.x + 1, pos.y);
        }

        // bound-checking to make sure it doesn't walk off the grid
        if (pos.y >= 0 && Grid[(int)pos.x, (int)pos.y - 1] < current)
        {
            current = Grid[(int)pos.x, (int)pos.y - 1];
            point = new Vector2(pos.x, pos.y - 1);
        }

        // bound-checking to make sure it doesn't walk off the grid
        if (pos.y < MapWidth && Grid[(int)pos.x, (int)pos.y + 1] < current)
        {
            current = Grid[(int)pos.x, (int)pos.y + 1];
            point = new Vector2(pos.x, pos.y + 1);
        }

        return point; // Return next node
    }
}
