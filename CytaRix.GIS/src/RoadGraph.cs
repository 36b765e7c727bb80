using System.Collections.Generic;

namespace CytaRix.GIS
{
	/// <summary>
	/// The road graph held in memory: coordinates, heights, roads and nodes, each in a list indexed
	/// as CommonGraphAndContextMethods indexes them. There is a single scope, so nodes are never
	/// copied between scopes.
	/// </summary>
	public class RoadGraph : CommonGraphAndContextMethods
	{
		public enum eShortestPathObjective
		{
			SP_OPTIMIZE_LENGTH,
			SP_OPTIMIZE_TIME
		}

		public enum eTravelDirection
		{
			TD_FORWARD,
			TD_BACKWARD
		}

		private readonly List<float> m_lstCoordEW = new List<float>();
		private readonly List<float> m_lstCoordNS = new List<float>();
		private readonly List<float> m_lstHeights = new List<float>();
		private readonly List<GraphRoad> m_lstRoads = new List<GraphRoad>();
		private readonly List<GraphNode> m_lstNodes = new List<GraphNode>();

		public RoadGraph(bool bLatLong)
		{
			m_bLatLong = bLatLong;
		}

		internal override int TotalCoords { get; set; }
		internal override int TotalHeights { get; set; }
		internal override int TotalRoads { get; set; }
		internal override int TotalNodes { get; set; }

		public override float GetCoordEW(int index) { return m_lstCoordEW[index]; }
		public override float GetCoordNS(int index) { return m_lstCoordNS[index]; }
		public override float GetHeight(int index) { return m_lstHeights[index]; }
		public override GraphNode GetNode(int index) { return m_lstNodes[index]; }
		public override GraphRoad GetRoad(int index) { return m_lstRoads[index]; }

		protected override void SetCoordEW(int index, float coordEW) { Set(m_lstCoordEW, index, coordEW); }
		protected override void SetCoordNS(int index, float coordNS) { Set(m_lstCoordNS, index, coordNS); }
		protected override void SetHeight(int index, float height) { Set(m_lstHeights, index, height); }
		protected override void SetNode(int index, GraphNode node) { Set(m_lstNodes, index, node); }
		protected override void SetRoad(int index, GraphRoad road) { Set(m_lstRoads, index, road); }

		protected override GraphNode GetNodeFromOrCopyNodeToCurrentScope(int index)
		{
			return GetNode(index);
		}

		/// <summary>
		/// Links every road added with AddRoad to the nodes at its two ends.
		/// </summary>
		public void AddRoadsToGraph()
		{
			for (int r = 0; r < TotalRoads; r++)
			{
				AddRoadToGraph(r);
			}
		}

		private static void Set<T>(List<T> list, int index, T value)
		{
			while (list.Count <= index)
			{
				list.Add(default(T));
			}
			list[index] = value;
		}
	}
}
