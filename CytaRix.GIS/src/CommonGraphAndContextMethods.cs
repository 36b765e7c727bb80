/*
 * Base class that keeps coordinates, heights, roads and nodes behind abstract indexed getters and
 * setters, and builds graph data on top of them. Each Total counter also serves as the next free
 * slot for the Add methods. Missing heights are filled by linear interpolation weighted by
 * distance along the road. Roads are given bounding boxes and are linked into the ConnectedRoads
 * lists of their end nodes.
 */
using System;
using CytaRix.Serialization;

namespace CytaRix.GIS
{
	public abstract class CommonGraphAndContextMethods
	{
		/*
		 * Conversion factor between latitude/longitude degrees and meters; assumes those coordinates are used. Actually, 
		 * this is a hyper-simplification since it assumes meters_per_degree won't depend on positions and no other 
		 * kind of UTM conversion is actually computed.
		 */
		public const double METERS_PER_DEGREE = 111317;

		/// <summary>
		/// Sentinel for a missing height. HeightIsValid only accepts values strictly above it.
		/// </summary>
		public static readonly int INVALID_HEIGHT = -1000;

		/// <summary>
		/// When set, ConvertCoordinateDistances turns degree differences into meters. Otherwise
		/// differences pass through unchanged.
		/// </summary>
		protected bool m_bLatLong; /*Use latitude-longitude coordinates*/

		internal abstract int TotalCoords { get; set; }
		internal abstract int TotalHeights { get; set; }
		internal abstract int TotalRoads { get; set; }
		internal abstract int TotalNodes { get; set; }

		public abstract float GetCoordEW(int index);
		public abstract float GetCoordNS(int index);
		public abstract float GetHeight(int index);
		public abstract GraphNode GetNode(int index);
		public abstract GraphRoad GetRoad(int index);

		// -- Specific setter methods

		protected abstract void SetCoordEW(int index, float coordEW);
		protected abstract void SetCoordNS(int index, float coordNS);
		protected abstract void SetHeight(int index, float height);
		protected abstract void SetNode(int index, GraphNode node);
		protected abstract void SetRoad(int index, GraphRoad road);

		protected abstract GraphNode GetNodeFromOrCopyNodeToCurrentScope(int index);

		// --

		public void SetIntermediateHeight(int heightIndex, int coordIndex, int heightIndexLowerBound = 0, int heightIndexUpperBound = -1)
		{
			// An upper bound of -1 means up to the last stored height.
			if (heightIndexUpperBound == -1)
			{
				heightIndexUpperBound = TotalHeights - 1;
			}
			// Heights that are already valid are left untouched.
			if (HeightIsValid(heightIndex)) return;
			int coordIndexBackward = coordIndex;
			int heightIndexBackward = heightIndex;
			// Height and coordinate indices move in step, which assumes the road's heights line up
			// one-to-one with its coordinates.
			while (!HeightIsValid(heightIndexBackward) && heightIndexBackward > heightIndexLowerBound)
			{
				heightIndexBackward--;
				coordIndexBackward--;
			}
			int coordIndexForward = coordIndex;
			int heightIndexForward = heightIndex;
			while (!HeightIsValid(heightIndexForward) && heightIndexForward < heightIndexUpperBound)
			{
				heightIndexForward++;
				coordIndexForward++;
			}
			float frontSumLength = (float)SumLength(coordIndexBackward, coordIndex);
			float rearSumLength = (float)SumLength(coordIndex, coordIndexForward);
			// This gives up when either side has no valid height within the bounds, or a zero
			// length would make the weight meaningless or divide by zero.
			if (frontSumLength == 0 || rearSumLength == 0 || !HeightIsValid(heightIndexBackward) || !HeightIsValid(heightIndexForward))
			{
				return;
			}
			// For example, neighbour heights of 10 and 20, with 30 m behind and 10 m ahead, give
			// 10 + 30/40 * 10 = 17.5.
			SetHeight(heightIndex, GetHeight(heightIndexBackward) + frontSumLength / (frontSumLength + rearSumLength) * (GetHeight(heightIndexForward) - GetHeight(heightIndexBackward)));
		}

		public void SetAllIntermediateHeight()
		{
			// For every road that has heights (iFirstHeightIndex >= 0), each interior vertex is
			// interpolated. The first and last coordinates keep their own heights.
			for (int r = 0; r < TotalRoads; r++)
			{
				GraphRoad road = GetRoad(r);
				int coordindex = road.iFirstCoordIndex;
				int heightindex = road.iFirstHeightIndex;
				if (heightindex >= 0)
				{
					coordindex++;
					heightindex++;
					while (coordindex < road.LastCoordIndex)
					{
						SetIntermediateHeight(heightindex++, coordindex++, road.iFirstHeightIndex, road.LastHeightIndex);
					}
				}
			}
		}

		public bool HeightIsValid(int heightIndex)
		{
			// The range check runs before GetHeight, so out-of-range indices count as invalid
			// instead of being read.
			return heightIndex < TotalHeights && heightIndex >= 0 && GetHeight(heightIndex) > INVALID_HEIGHT;
		}

		protected double SumLength(int iFromCoordIndex, int iToCoordIndex)
		{
			double dfLen = 0;
			// Sums the segment lengths between consecutive coordinates. When from >= to, the
			// result is 0.
			for (int i = iFromCoordIndex; i < iToCoordIndex; i++)
			{
				double dfDiffEW = GetCoordEW(i) - GetCoordEW(i + 1);
				double dfDiffNS = GetCoordNS(i) - GetCoordNS(i + 1);
				// Every segment is scaled with the mean latitude of the two end coordinates, not
				// the segment's own latitude.
				ConvertCoordinateDistances(ref dfDiffEW, ref dfDiffNS, ((double)GetCoordNS(iFromCoordIndex) + (double)GetCoordNS(iToCoordIndex)) / 2);
				dfLen += Math.Sqrt(dfDiffEW * dfDiffEW + dfDiffNS * dfDiffNS);
			}
			return dfLen;
		}

		public void ConvertCoordinateDistances(ref double dfDiffEW, ref double dfDiffNS, double dfNS, double? cosNS = null)
		{
			if (m_bLatLong)
			{
				// For example, at NS 60 the cosine is 0.5, so 1 degree EW becomes 55658.5 m. A
				// caller can pass cosNS to skip the cosine computation.
				dfDiffEW *= METERS_PER_DEGREE * (cosNS ?? Math.Cos(dfNS * Math.PI / 180));
				dfDiffNS *= METERS_PER_DEGREE;
			}
		}

		protected void SetRoadExtremeCoords()
		{
			GraphRoad road;
			for (int r = 0; r < TotalRoads; r++)
			{
				road = GetRoad(r);
				if (road != null)
				{
					SetRoadExtremeCoords(road);
				}
			}
		}

		protected void SetRoadExtremeCoords(GraphRoad road)
		{
			int c;
			double dfEWMin, dfEWMax, dfNSMin, dfNSMax;
			// The box starts from the first coordinate. The loop runs to LastCoordIndex inclusive.
			dfEWMin = dfEWMax = GetCoordEW(road.iFirstCoordIndex);
			dfNSMin = dfNSMax = GetCoordNS(road.iFirstCoordIndex);
			for (c = road.iFirstCoordIndex; c <= road.LastCoordIndex; c++)
			{
				if (GetCoordEW(c) < dfEWMin)
				{
					dfEWMin = GetCoordEW(c);
				}
				if (GetCoordEW(c) > dfEWMax)
				{
					dfEWMax = GetCoordEW(c);
				}
				if (GetCoordNS(c) < dfNSMin)
				{
					dfNSMin = GetCoordNS(c);
				}
				if (GetCoordNS(c) > dfNSMax)
				{
					dfNSMax = GetCoordNS(c);
				}
			}
			road.fMinEW = (float)dfEWMin;
			road.fMaxEW = (float)dfEWMax;
			road.fMinNS = (float)dfNSMin;
			road.fMaxNS = (float)dfNSMax;
		}

		protected void AddExtraCoord(float fEW, float fNS)
		{
			// Both components are written at the same index before TotalCoords is incremented
			// once.
			SetCoordEW(TotalCoords, fEW);
			SetCoordNS(TotalCoords++, fNS);
		}

		protected void AddExtraHeight(float fHeight)
		{
			SetHeight(TotalHeights++, fHeight);
		}

		protected void AddInvalidHeight()
		{
			AddExtraHeight(INVALID_HEIGHT);
		}

		public void AddRoad(int iFromNode, int iToNode, int iId, GraphRoad.Flags1 wFlags1, float fLength, int iFirstCoordIndex, int iLastCoordIndex, int iFirstHeightIndex, GraphRoad roadToCopyRemainingAttributesFrom)
		{
			// Attributes not set below come from the given template road through Clone.
			GraphRoad road = roadToCopyRemainingAttributesFrom.Clone();

			/* Update now-modified 'attributes' */

			// Directional (double checking)
			road.iFromNode = iFromNode;
			road.iToNode = iToNode;

			// Id and length
			road.iId = iId;
			/*set a minimum length for the road of 0.1 m because if road length is zero crashes in calculating navigation points or txt inst */
			road.fLength = Math.Max(fLength, 0.1f);

			// Flags
			road.wFlags1 = wFlags1;

			// Coordinates
			road.iFirstCoordIndex = iFirstCoordIndex;
			road.LastCoordIndex = iLastCoordIndex;

			// Heights
			road.iFirstHeightIndex = iFirstHeightIndex;

			// Compute extremes
			SetRoadExtremeCoords(road);

			// The road is appended at the current TotalRoads index.
			SetRoad(TotalRoads++, road);
		}

		protected void AddRoadToGraph(int iRoad)
		{
			GraphNode node;
			GraphRoad road = GetRoad(iRoad);

			// An index at or beyond TotalNodes counts as an empty slot. A new node is created
			// there and TotalNodes grows to cover that id.
			if (road.iFromNode < TotalNodes) node = GetNode(road.iFromNode);
			else node = null;

			if (node == null)
			{
				node = new GraphNode();
				SetNode(road.iFromNode, node);
				if (road.iFromNode >= TotalNodes) TotalNodes = road.iFromNode + 1;
			}
			else
			{
				node = GetNodeFromOrCopyNodeToCurrentScope(road.iFromNode);
			}

			// Each end node records the road index together with the opposite node. A road whose
			// two ends are the same node adds two entries to that node.
			node.ConnectedRoads.Add(new GraphNode.RoadEndpoint(iRoad, road.iToNode));

			if (road.iToNode < TotalNodes) node = GetNode(road.iToNode);
			else node = null;

			if (node == null)
			{
				node = new GraphNode();
				SetNode(road.iToNode, node);
				if (road.iToNode >= TotalNodes) TotalNodes = road.iToNode + 1;
			}
			else
			{
				node = GetNodeFromOrCopyNodeToCurrentScope(road.iToNode);
			}

			node.ConnectedRoads.Add(new GraphNode.RoadEndpoint(iRoad, road.iFromNode));
		}

		/// <summary>
		/// Writes the EW and NS values at their own positions and then grows TotalCoords by one.
		/// </summary>
		public void InsertCoord(int positionEW, int positionNS, float coordEW, float coordNS) /* insert a single coord at the specified position in the array */
		{
			SetCoordEW(positionEW, coordEW);
			SetCoordNS(positionNS, coordNS);
			TotalCoords++;
		}

		public void InsertHeight(int heightIndex, float height) /* insert a single height at the specified position in the array */
		{
			SetHeight(heightIndex, height);
			TotalHeights++;
		}
	}
}
