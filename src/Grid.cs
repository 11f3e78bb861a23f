/*
 * Builds a grid of nodes over a rectangle centered on the world origin. A node is marked
 * unwalkable when a circle at its center touches the unwalkable layers. The grid maps world points
 * to nodes and finds each node's up to eight neighbors. InitializeGridSize must run before
 * CreateGrid, and CreateGrid before any lookup. A path list set on the grid is drawn in gizmos and
 * turned into waypoints by NodeToVector, ending at the point given to SetEndPoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grid : MonoBehaviour
{
	public bool showGizmos;

	public Vector2 gridWorldSize;
	public float   nodeRadius;
	public LayerMask unwalkableMask;

	Node[,] grid;

	float nodeDiameter;
	int gridSizeX, gridSizeY;

	Vector3 storedEnd;
	public List<Node> path;

	public void InitializeGridSize()
	{
		nodeDiameter = nodeRadius * 2;
		// A size of (10, 6) with radius 0.5 gives a diameter of 1 and a 10 by 6 grid, so MaxSize
		// is 60.
		gridSizeX = Mathf.RoundToInt(gridWorldSize.x / nodeDiameter);
		gridSizeY = Mathf.RoundToInt(gridWorldSize.y / nodeDiameter);
	}

	public int MaxSize
	{
		get
		{
			return gridSizeX * gridSizeY;
		}
	}

	public void CreateGrid()
	{
		grid = new Node[gridSizeX, gridSizeY];
		Vector2 worldBottomLeft = -Vector3.right * gridWorldSize.x / 2 - Vector3.up * gridWorldSize.y / 2;

		for (int x = 0; x < gridSizeX; x++)
		{
			for (int y = 0; y < gridSizeY; y++)
			{
				Vector2 worldPoint = worldBottomLeft + Vector2.right * (x * nodeDiameter + nodeRadius) + Vector2.up * (y * nodeDiameter + nodeRadius);
				bool walkable = !(Physics2D.CircleCast(worldPoint, nodeRadius, Vector2.zero, 0.1f, unwalkableMask));
				grid[x, y] = new Node(walkable, worldPoint, x, y);
			}
		}
	}

	public Node NodeFromWorldPoint(Vector3 worldPoint)
	{
		float percentX = (worldPoint.x + gridWorldSize.x / 2) / gridWorldSize.x;
		float percentY = (worldPoint.y + gridWorldSize.y / 2) / gridWorldSize.y;
		percentX       = Mathf.Clamp01(percentX);
		percentY       = Mathf.Clamp01(percentY);

		// Points outside the rectangle are clamped to the edge nodes. For x = 0 on 10 columns, 9 *
		// 0.5 = 4.5, which Mathf.RoundToInt rounds half to even, giving 4.
		int x = Mathf.RoundToInt((gridSizeX - 1) * percentX);
		int y = Mathf.RoundToInt((gridSizeY - 1) * percentY);
		return grid[x, y];
	}

	public List<Node> GetNeighbors(Node node)
	{
		List<Node> neighbors = new List<Node>();

		for (int x = -1; x <= 1; x++)
		{
			for (int y = -1; y <= 1; y++)
			{
				if (x == 0 && y == 0)
					continue;

				int checkX = node.gridX + x;
				int checkY = node.gridY + y;

				if (checkX >= 0 && checkX < gridSizeX && 
				    checkY >= 0 && checkY < gridSizeY)
				{
					neighbors.Add(grid[checkX, checkY]);
				}
			}
		}

		return neighbors;
	}

	void OnDrawGizmos()
	{
		if (showGizmos)
		{
			Gizmos.DrawWireCube(transform.position, new Vector3(gridWorldSize.x, gridWorldSize.y, 1));
			if (grid != null)
			{
				foreach (Node node in grid)
				{
					Gizmos.color = (node.walkable) ? Color.white : Color.red;
					if (path != null)
						if (path.Contains(node))
							Gizmos.color = Color.black;
					Gizmos.DrawCube(node.worldPosition, Vector3.one * (nodeDiameter * .5f));
				}
			}
		}
	}

	public void SetEndPoint(Vector3 setend)
	{
		storedEnd = setend;
	}

	public Vector3[] NodeToVector(bool nearPoint = false)
	{
		if (path == null)
			return null;
		List<Vector3> newList = new List<Vector3>();
		foreach (Node node in path)
		{
			newList.Add(node.worldPosition);
		}

		if (newList.Count > 0)
		{
			// The last node is replaced by the stored end. With nearPoint, the node before it is
			// dropped too and no end is added. Three nodes give [n0, n1, end] without nearPoint
			// and [n0] with it, while a single node with nearPoint still gives [end].
			newList.RemoveAt(newList.Count - 1);
			if(nearPoint && newList.Count > 0)
			{
				newList.RemoveAt(newList.Count - 1);
			}
			else
			{
				newList.Add(storedEnd);
			}
		}

		return newList.ToArray();
	}
}
