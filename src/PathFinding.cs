/*
 * Runs A* search over the Grid component on the same object. GetPath maps both points to nodes,
 * then keeps closing the open node with the lowest fCost, with ties going to the lower hCost,
 * until the target closes. It then retraces the parent links into grid.path, and the grid turns
 * that path into positions. Costs and parents are stored on the shared nodes, so each search
 * overwrites the previous one's.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Grid))]
public class PathFinding : MonoBehaviour
{
	Grid grid;

	void Awake()
	{
		grid = GetComponent<Grid>();
	}

	public void UpdateGrid()
	{
		grid.InitializeGridSize();
		grid.CreateGrid();
	}

	// A* over the grid; null when the end can't be reached.
	public Vector3[] GetPath(Vector3 startPos, Vector3 endPos, bool nearPoint = false)
	{
		Node startNode = grid.NodeFromWorldPoint(startPos);
		Node targetNode = grid.NodeFromWorldPoint(endPos);
		// The stored path is cleared before the walkability check, so a refused request also
		// leaves grid.path null.
		grid.path = null;
		grid.SetEndPoint(endPos);

		if (!startNode.walkable || !targetNode.walkable)
			return null;

		List<Node> openSet = new List<Node>();
		HashSet<Node> closedSet = new HashSet<Node>();
		startNode.gCost = 0;
		startNode.hCost = GetDistance(startNode, targetNode);
		startNode.parent = null;
		openSet.Add(startNode);

		while (openSet.Count > 0)
		{
			Node currentNode = openSet[0];
			foreach (Node node in openSet)
			{
				if (node.fCost < currentNode.fCost || node.fCost == currentNode.fCost && node.hCost < currentNode.hCost)
					currentNode = node;
			}
			openSet.Remove(currentNode);
			closedSet.Add(currentNode);

			if (currentNode == targetNode)
			{
				grid.path = RetracePath(startNode, targetNode);
				return grid.NodeToVector(nearPoint);
			}

			foreach (Node neighbor in grid.GetNeighbors(currentNode))
			{
				if (!neighbor.walkable || closedSet.Contains(neighbor))
					continue;

				int newCost = currentNode.gCost + GetDistance(currentNode, neighbor);
				bool inOpenSet = openSet.Contains(neighbor);
				// The !inOpenSet test is needed because a node's gCost may still hold a lower
				// value from an earlier search.
				if (newCost < neighbor.gCost || !inOpenSet)
				{
					neighbor.gCost = newCost;
					neighbor.hCost = GetDistance(neighbor, targetNode);
					neighbor.parent = currentNode;
					if (!inOpenSet)
						openSet.Add(neighbor);
				}
			}
		}
		return null;
	}

	List<Node> RetracePath(Node startNode, Node endNode)
	{
		List<Node> path = new List<Node>();
		Node currentNode = endNode;
		// The start node is never added, so the path begins one step away from it, and a start
		// equal to the target gives an empty list.
		while (currentNode != startNode)
		{
			path.Add(currentNode);
			currentNode = currentNode.parent;
		}
		path.Reverse();
		return path;
	}

	int GetDistance(Node nodeA, Node nodeB)
	{
		int dstX = System.Math.Abs(nodeA.gridX - nodeB.gridX);
		int dstY = System.Math.Abs(nodeA.gridY - nodeB.gridY);
		// A diagonal step costs 14 and a straight step costs 10, so dx 3 and dy 1 gives 14·1 +
		// 10·2 = 34.
		if (dstX > dstY)
			return 14 * dstY + 10 * (dstX - dstY);
		return 14 * dstX + 10 * (dstY - dstX);
	}
}
