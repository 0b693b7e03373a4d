/*
 * Keeps a rectangular grid of NavCell objects in one flat row-major array and answers terrain
 * queries on it: the type at grid coordinates, the cell under a world position, neighbours by
 * direction, and the nearest air or standable cell. World positions are measured from the first
 * cell's position. Neither the constructor nor UpdateParameters allocates or fills cells, so that
 * must happen before any query.
 */
using System;
using UnityEngine;
using Priority_Queue;

[Serializable]
public class NavGrid  {
    public float cellSize;
    public int width, height;
    [HideInInspector]
    public NavCell[] cells;
    /// <summary>
    /// Row stride exponent: index = (y &lt;&lt; mGridWidthLog2) + x, which matches y * width only
    /// when width is a power of two; with width 16 it is 4, so (3,2) maps to 35.
    /// </summary>
    public int mGridWidthLog2;

    public NavGrid(int width, int height, float cellSize) 
	{
		UpdateParameters(width, height, cellSize);
	}

	/// <summary>
	/// Ground, OneWay and TrueOneWay all count here, and off-grid coordinates return false rather
	/// than throwing.
	/// </summary>
	public bool IsGround(int posX, int posY){
		if(posY < 0 || posY >= height || posX < 0 || posX >= width)
			return false;
		return cells[ (posY << mGridWidthLog2)+ posX].celType == NavCellType.Ground
            || cells[(posY << mGridWidthLog2) + posX].celType == NavCellType.OneWay
            || cells[(posY << mGridWidthLog2) + posX].celType == NavCellType.TrueOneWay;
	}

    /// <summary>
    /// Matches OneWay only, so a TrueOneWay cell gives false here though IsGround accepts it.
    /// </summary>
    public bool IsOneWayPlatform(int posX, int posY)
    {
        if (posY < 0 || posY >= height || posX < 0 || posX >= width)
        {
            return false;
        }
        return cells[(posY << mGridWidthLog2) + posX].celType == NavCellType.OneWay;
    }


    /// <summary>
    /// Off-grid coordinates also give false, so they are neither air nor ground.
    /// </summary>
    public bool IsAir(int posX, int posY) {
		if(posY<0 || posY>= height || posX < 0 || posX >= width)
			return false;
		return cells[(posY << mGridWidthLog2) + posX].celType == NavCellType.Air;
	}

	/// <summary>
	/// Column 0 of Pathfinding.DIRECTION is added to posX and column 1 to posY; newX ends up as the
	/// row checked against height and newY as the column checked against width, and null is
	/// returned off the grid.
	/// </summary>
	public NavCell GetNeighbour(NavCell cell, NavDir index){
		int newX = cell.posY + Pathfinding.DIRECTION[(int)index, 1];
		int newY = (cell.posX + Pathfinding.DIRECTION[(int)index, 0]);
		if(newY < 0 || newY >= width || newX < 0 || newX >= height)
			return null;
		else
			return cells[newY + (newX << mGridWidthLog2)];
	}

    public NavCell GetCellAfterIndex(int x, int y)
    {
        if (x >= 0 && x < width && y >= 0 && y < height)
        {
            return cells[(y << mGridWidthLog2) + x];
        }
        else return null;
    }

    /// <summary>
    /// Checks column x from y0 to y1 inclusive in either order; only Ground counts, not the one-way
    /// types.
    /// </summary>
    public bool AnySolidBlockInStripe(int x, int y0, int y1)
    {
        int top, bottom;

        if (y0 <= y1)
        {
            bottom = y0;
            top = y1;
        }
        else
        {
            bottom = y1;
            top = y0;
        }

        for (int currentY = bottom; currentY <= top; currentY++)
        {
            if (GetCellAfterIndex(x, currentY).celType == NavCellType.Ground)
            {
                return true;
            }

        }

        return false;
    }

	/// <summary>
	/// Expects every entry of cells to exist already and reserves room for 20 colliders in each.
	/// </summary>
	internal void InitCells()
	{
		for (int i = 0; i < cells.Length; i++)
		{
			cells[i].collidersObstructing.Capacity = 20;
		}
	}

	/// <summary>
	/// Scans the whole column under pos and, among Air cells directly above a Ground, OneWay or
	/// TrueOneWay cell, keeps the one with the smallest SqrDistanceTo pos; null if pos is off the
	/// grid without clamping or the column has none.
	/// </summary>
	public NavCell GetClosestGroundedCellToPosition(Vector3 pos, bool clampToGrid = false)
	{
        var dist = Single.MaxValue;
		NavCell closest = null;

		int posX = -1;
		int posY = -1;
		var cell = GetCellAfterWorldCoordinates(pos, out posX, out posY, clampToGrid);
		if(cell != null)
		{
			for(int i = 0; i < height; i++)
			{
                NavCell col_cell = GetCellAfterIndex(posX, i);
				if(col_cell.celType == NavCellType.Ground || col_cell.celType == NavCellType.OneWay || col_cell.celType == NavCellType.TrueOneWay)
				{
                    NavCell next = GetNeighbour(col_cell, NavDir.Up);
                    if (next != null && next.celType == NavCellType.Air)
                    {
					    var newdist = next.position.SqrDistanceTo(pos);
					    if(newdist < dist && next != null)
					    {
						    closest = next;
						    dist = newdist;
					    }
                    }
				}
			}
		}
		return closest;
	}

    /// <summary>
    /// Walks down from the cell below pos, passing every non-Ground cell when onlyGround is set and
    /// only Air cells otherwise, then returns the last cell above the stopping cell; null when pos
    /// is off the grid or the walk leaves the bottom.
    /// </summary>
    public NavCell GetGroundCellUnderPosition(Vector3 pos, bool onlyGround)
    {
        NavCell NavCell = GetCellAfterWorldCoordinates(pos);
        var nextCell = NavCell != null ? GetNeighbour(NavCell, NavDir.Down) : null;

        while (nextCell != null && ((onlyGround && nextCell.celType != NavCellType.Ground) || (!onlyGround && nextCell.celType == NavCellType.Air)))
        {
            NavCell = nextCell;
            nextCell = GetNeighbour(nextCell, NavDir.Down);
        }
        return nextCell != null ? NavCell : null;
    }

	/// <summary>
	/// Rounds the offset from cells[0].position to whole cells: with cellSize 0.5 and the first
	/// cell at the origin, pos (1.2, 0.7) gives x = 2, y = 1; unclamped off-grid positions return
	/// null with posX and posY left at -1.
	/// </summary>
	public NavCell GetCellAfterWorldCoordinates(Vector3 pos, out int posX, out int posY, bool clampToGrid = false)
	{
		posX = -1;
		posY = -1;

        Vector3 initialPos = cells[0].position;
        int x = Mathf.RoundToInt((pos.x - initialPos.x) / cellSize) ;
        int y = Mathf.RoundToInt((pos.y - initialPos.y) / cellSize);
		if(clampToGrid)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
		}

        if (x >= 0 && x < width && y >= 0 && y < height)
        {
            posX = x;
            posY = y;
            int index = (y << mGridWidthLog2) + x;
            return cells[index];
        }
        else
        {
            return null;
        }
    }

    public NavCell GetClosesedAirCellAfterWorldPosition(Vector3 pos)
    {
        int posX, posY;
        var initCell = GetCellAfterWorldCoordinates(pos, out posX, out posY, true);
        var res = CircularSearchAirCell(posX, posY, (NavCell ncell) =>
        {
            return ncell != null && ncell.celType == NavCellType.Air;
        });

        return res;
    }

    /// <summary>
    /// Same spiral search, accepting only an Air cell whose lower neighbour is Ground, OneWay or
    /// TrueOneWay.
    /// </summary>
    public NavCell GetClosestGroundedCellAfterWorldPosition(Vector3 pos)
    {
        int posX, posY;
        var initCell = GetCellAfterWorldCoordinates(pos, out posX, out posY, true);
        var res = CircularSearchAirCell(posX, posY, (NavCell ncell) =>
        {
            if(ncell != null && ncell.celType == NavCellType.Air)
            {
                var under = GetNeighbour(ncell, NavDir.Down);
                return under != null && (under.celType == NavCellType.Ground || under.celType == NavCellType.OneWay || under.celType == NavCellType.TrueOneWay);
            }
            else
            {
                return false;
            }
        });


        return res;
    }

    private delegate bool CellValid(NavCell n);

    /// <summary>
    /// Spiral outward from (posX,posY) and return the first cell the validator accepts. Cells off
    /// the grid are passed as null. Steps are max(width,height) squared within a window of half of
    /// the grid each way: a 10 by 4 grid gives 100 steps with x in -5..5 and y in -2..2.
    /// </summary>
    private NavCell CircularSearchAirCell(int posX, int posY, CellValid validator) {
        //https://stackoverflow.com/questions/398299/looping-in-a-spiral
        int x, y;
        int dx, dy;
        x = y = dx = 0;
        dy = -1;
        int t = Mathf.Max(width, height);
        int maxI = t * t;
        int halfGridX = width / 2;
        int halfGridY = height / 2;

        for (int i = 0; i < maxI; i++)
        {
            // Offsets outside half the grid are skipped but still use up steps of the maxI budget.
            if ((-halfGridX <= x) && (x <= halfGridX) && (-halfGridY <= y) && (y <= halfGridY))
            {
                var cell = GetCellAfterIndex(posX + x, posY + y);
                if (validator(cell))
                {
                    return cell;
                }
            }
            // Turns at the spiral's corners, giving the order (0,0), (1,0), (1,1), (0,1), (-1,1),
            // (-1,0), (-1,-1), (0,-1), (1,-1), (2,-1) and onward.
            if ((x == y) || ((x < 0) && (x == -y)) || ((x > 0) && (x == 1 - y)))
            {
                // t is reused as a temporary to rotate the step (dx, dy) a quarter turn to (-dy,
                // dx).
                t = dx;
                dx = -dy;
                dy = t;
            }
            x += dx;
            y += dy;

        }
        return null;
    }

    public NavCell GetCellAfterWorldCoordinates(Vector3 pos) //Overload
    {
        int x = 0;
        int y = 0;
        return GetCellAfterWorldCoordinates(pos, out x, out y);
    }

    /// <summary>
    /// Mathf.Log is truncated to an int, so a width of 10 gives 3.
    /// </summary>
    public void UpdateParameters(int gridWidth, int gridHeight, float cellSize)
    {
        this.width = gridWidth;
        this.height = gridHeight;
        this.cellSize = cellSize;
        mGridWidthLog2 = (int)Mathf.Log(width, 2);
    }
}
