/*
 * Mutable record of one point on a shortest path: its position and pickup position, the road,
 * coordinate and node it maps to, accumulated length, time and costs, and travel directions. Clone
 * makes a memberwise copy.
 */
using CytaRix.Serialization;

namespace CytaRix.GIS
{
	public class ShortestPathPoint
	{
		public int iId;
		public string strName;
		public double dfEW;
		public double dfNS;
		public double dfPickupEW;
		public double dfPickupNS;
		public int iRoad;
		public int iCoordIndex;
		public int iNode;
		public double dfLength;
		public double dfTime;
		public double dfExtraCost;
		public double dfTotCost;
		public double dfTurnLength;
		public double dfTurnTime;
		public RoadGraph.eTravelDirection nFromPointTravelDirection;
		public RoadGraph.eTravelDirection nToPointTravelDirection;
		public bool bMustBeOnRightSide;

		public ShortestPathPoint Clone() { return (ShortestPathPoint)MemberwiseClone(); }

		public ShortestPathPoint() { }

		public ShortestPathPoint(int id, int node, int road, int coord)
		{
			iId = id;
			iRoad = road;
			iCoordIndex = coord;
			iNode = node;
		}
	}
}
