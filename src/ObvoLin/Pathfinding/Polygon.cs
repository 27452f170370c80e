namespace ObvoLin.Pathfinding {
	/// <summary>
	/// A polygon of the walkable area, as PathPositionReference names it.
	/// </summary>
	public class Polygon {
	}
}
