/*
 * Holds one grid cell's data: its integer grid coordinates, its type, its world position with the
 * XY square it covers, and the colliders listed as obstructing it.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;
using UnityEngine;

[Serializable]
public class NavCell
{ 
    public Vector3 position;
    public NavCellType celType;
    public Vector2 minBounds;
    public Vector2 maxBounds;
    [SerializeField]
    public List<Collider> collidersObstructing;
    public bool temporary;
    public int posX;
    public int posY;
    public float celSize;

    public NavCell(int x, int y, float _celSize, Vector3 _position)
    {
        this.posX = x;
        this.posY = y;
        this.celSize = _celSize;
		position = _position;
		// The bounds form a square of side celSize centred on position in X and Y: celSize 1 at
		// (2,3) gives (1.5,2.5) to (2.5,3.5).
		minBounds = new Vector2(position.x - celSize*0.5f, position.y - celSize*0.5f);
		maxBounds = new Vector2(position.x + celSize*0.5f, position.y + celSize*0.5f);
		collidersObstructing = new List<Collider>();
	}

    /// <summary>
    /// Leaves position and bounds at their defaults until UpdatePosition sets them.
    /// </summary>
    public NavCell(int x, int y, float _celSize, NavCellType type)
    {
        this.posX = x;
        this.posY = y;
        this.celSize = _celSize;
        this.celType = type;
        collidersObstructing = new List<Collider>();
    }

	public void UpdatePosition(Vector3 _position)
	{
		position = _position;
		minBounds = new Vector2(position.x - celSize*0.5f, position.y - celSize*0.5f);
		maxBounds = new Vector2(position.x + celSize*0.5f, position.y + celSize*0.5f);
	}
}
