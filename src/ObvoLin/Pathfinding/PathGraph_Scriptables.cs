/*
 * Serializable grid data for pathfinding: each GridColumn holds a Row array of GridNode cells with
 * X, Y, node and surface codes, plus facing directions and polygon positions.
 */
using System;
using UnityEngine;

namespace ObvoLin.Pathfinding {
	[Serializable]
	public struct GridNode {
		public int X;
		public int Y;

		public int NodeType;
		
		public int SurfaceType;
	}
	
	[Serializable]
	public struct GridColumn {

		public GridNode[]					Row;
	}
	
	public enum FacingDirection {
		None,
		North,
		North_East,
		North_West,
		East,
		West,
		South,
		South_East,
		South_West
	};
	
	public struct PathPositionReference {
		public Polygon Polygon;
		public Vector3 Position;
		public FacingDirection Direction;
	}
}
