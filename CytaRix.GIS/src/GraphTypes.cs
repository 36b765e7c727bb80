/*
 * Holds the road and node records of a road graph. GraphRoad is a bag of public fields; the bits
 * in wFlags1 drive its direction, roundabout and U-turn properties. Coordinates and heights are
 * referenced as first-index ranges that share one count. SameRoad compares most public fields by
 * reflection, while HaveSameRoadAttributes checks listed attributes and speeds and can compare
 * against reversed direction flags. GraphNode keeps the list of road-and-node pairs attached to a
 * node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace CytaRix.GIS
{
	[DebuggerDisplay("Id={iId}, FromNode={iFromNode}, ToNode={iToNode}, TypeOfRoad={iType}")]
	public class GraphRoad
	{
		public int iFromNode, iToNode, iId;
		public float fLength;
		public int iFirstCoordIndex;
		public int iNumberOfCoords;
		public float fMinEW, fMaxEW, fMinNS, fMaxNS;
		public byte byStatusFlag;
		public int iType;
		public GraphRoad.Flags1 wFlags1;
		public byte[] abySpeed;
		public string strRoadName;

		public ushort wMainRoadNumber;
		public ushort wRoadWidth;
		public ushort wMaxVehicleWidth;
		public ushort wMaxVehicleLength;
		public ushort wMaxVehicleHeight;
		public ushort wMaxVehicleGrossWeight;
		public ushort wStartAngle;
		public ushort wStopAngle;
		public ushort wNumberOfLanes;

		/// <summary>
		/// -1 means no heights; otherwise height entries run in parallel with the coordinates and
		/// use iNumberOfCoords as their count.
		/// </summary>
		public int iFirstHeightIndex = -1;

		public GraphRoad()
		{
		}


		public bool Cyclic
		{
			get { return this.iFromNode == this.iToNode; }
		}

		public bool SameRoad(GraphRoad road)
		{
			foreach (FieldInfo field in ComparisonFields)
			{
				if (!Equals(field.GetValue(this), field.GetValue(road)))
				{
					return false;
				}
			}
			return true;
		}


		public int LastCoordIndex
		{
			get { return this.iFirstCoordIndex + this.iNumberOfCoords - 1; }
			// Setting keeps iFirstCoordIndex and adjusts the count: first 10 and last 14 give 5
			// coordinates.
			set { this.iNumberOfCoords = value - this.iFirstCoordIndex + 1; }
		}

		public int LastHeightIndex
		{
			get { return this.iFirstHeightIndex + this.iNumberOfCoords - 1; }
		}

		public bool HeightIsValid { get { return iFirstHeightIndex >= 0; } }

		public ushort Width
		{
			get { return wRoadWidth; }
		}

		public bool ForwardDirectionIsForbidden
		{
			get { return (wFlags1 & GraphRoad.Flags1.ForwardDirectionIsForbidden) > 0; }
		}
		public bool BackwardDirectionIsForbidden
		{
			get { return (wFlags1 & GraphRoad.Flags1.BackwardDirectionIsForbidden) > 0; }
		}

		public bool BothDirectionsAreForbidden
		{
			get { return ForwardDirectionIsForbidden && BackwardDirectionIsForbidden; }
		}

		public bool IsDirectionalForwards
		{
			// True only when backward is forbidden and forward is allowed; IsDirectionalBackwards
			// is the mirror case, and IsDirectional is true for either one.
			get { return (wFlags1 & (GraphRoad.Flags1.ForwardDirectionIsForbidden | GraphRoad.Flags1.BackwardDirectionIsForbidden)) == GraphRoad.Flags1.BackwardDirectionIsForbidden; }
		}

		public bool IsDirectionalBackwards
		{
			get { return (wFlags1 & (GraphRoad.Flags1.ForwardDirectionIsForbidden | GraphRoad.Flags1.BackwardDirectionIsForbidden)) == GraphRoad.Flags1.ForwardDirectionIsForbidden; }
		}

		public bool IsDirectional
		{
			get { return ForwardDirectionIsForbidden ^ BackwardDirectionIsForbidden; }
		}

		internal GraphRoad.Flags1 Flags1ForReverseDirection
		{
			// Swaps the two direction bits and keeps the rest: flags 5 (forward forbidden,
			// roundabout) become 6 (backward forbidden, roundabout).
			get { return ClearDirectionFlags(this.wFlags1) | (this.ForwardDirectionIsForbidden ? GraphRoad.Flags1.BackwardDirectionIsForbidden : 0) | (this.BackwardDirectionIsForbidden ? GraphRoad.Flags1.ForwardDirectionIsForbidden : 0); }
		}

		internal static GraphRoad.Flags1 ClearDirectionFlags(GraphRoad.Flags1 wFlags1)
		{
			return wFlags1 & ~(GraphRoad.Flags1.ForwardDirectionIsForbidden | GraphRoad.Flags1.BackwardDirectionIsForbidden);
		}

		public bool IsRoundabout
		{
			get { return (wFlags1 & GraphRoad.Flags1.IsRoundabout) > 0; }
		}

		public bool IsEuropeanRoute
		{
			get { return (wFlags1 & GraphRoad.Flags1.IsEuropeanRoute) > 0; }
		}

		public bool MadeForUTurns
		{
			get { return (wFlags1 & GraphRoad.Flags1.MadeForUTurns) > 0; }
		}

		public bool DontUseWhenUTurnsAreAllowed
		{
			get { return (wFlags1 & GraphRoad.Flags1.DontUseWhenUTurnsAreAllowed) > 0; }
		}

		public ushort RoadNumber
		{
			get { return this.wMainRoadNumber; }
		}

		static IEnumerable<FieldInfo> ComparisonFields
		{
			get
			{
				// Reflection runs on every access. Fields whose names contain CoordIndex, wFlags
				// or abySpeed are left out, so iId, node ids, length, bounds and iFirstHeightIndex
				// still take part, and roads with different iId never match.
				return typeof(GraphRoad).GetFields().Where(field => !field.Name.Contains("CoordIndex") && !field.Name.Contains("wFlags") && !field.Name.Contains("abySpeed"));
			}
		}

		internal static bool HaveSameRoadAttributes(GraphRoad road1, GraphRoad road2, bool useOppositeDirections)
		{
			bool haveSameAttributes = true;
			// When useOppositeDirections is false, road2's flags are compared after swapping its
			// direction bits; otherwise they are compared as stored.
			if (road2.byStatusFlag != road1.byStatusFlag || road2.iType != road1.iType || road2.wMainRoadNumber != road1.wMainRoadNumber || road2.wMaxVehicleHeight != road1.wMaxVehicleHeight || road2.wMaxVehicleGrossWeight != road1.wMaxVehicleGrossWeight || road2.wMaxVehicleLength != road1.wMaxVehicleLength || road2.wMaxVehicleWidth != road1.wMaxVehicleWidth || road2.wRoadWidth != road1.wRoadWidth || road2.strRoadName != road1.strRoadName || (useOppositeDirections ? road2.wFlags1 : road2.Flags1ForReverseDirection) != road1.wFlags1)
			{
				haveSameAttributes = false;
			}
			// Only the first six speed entries are compared, so both arrays need at least six.
			for (int idxSpeed = 0; haveSameAttributes && idxSpeed < 6; idxSpeed++)
			{
				if (road2.abySpeed[idxSpeed] != road1.abySpeed[idxSpeed])
				{
					haveSameAttributes = false;
				}
			}
			return haveSameAttributes;
		}


		public GraphRoad Clone()
		{
			// MemberwiseClone copies every field, and abySpeed is then copied separately so the
			// clone's speeds can change without touching this road; abySpeed must not be null.
			var clonedRoad = (GraphRoad)this.MemberwiseClone();

			clonedRoad.abySpeed = (byte[])abySpeed.Clone();

			return clonedRoad;
		}

		[Flags]
		public enum Flags1 : ushort
		{
			ForwardDirectionIsForbidden = 1,
			BackwardDirectionIsForbidden = 2,
			IsRoundabout = 4,
			IsEuropeanRoute = 8,
			MadeForUTurns = 16,
			DontUseWhenUTurnsAreAllowed = 32,
		}
	}

	public class GraphNode
	{
		public struct RoadEndpoint
		{
			public RoadEndpoint(int iRoad, int iNode)
			{
				Road = iRoad;
				Node = iNode;
			}

			public int Road { get; set; }
			public int Node { get; set; }
		}

		public List<RoadEndpoint> ConnectedRoads { get; set; } = new List<RoadEndpoint>();
	}
}
