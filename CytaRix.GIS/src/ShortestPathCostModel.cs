using System.Collections.Generic;
using System.Linq;

namespace CytaRix.GIS
{
	public class ShortestPathCostModel
	{
		/*
		 * The cost model: how costly is it to travel?
		 */
		public double CostPerSecond { get; set; }
		public double CostPerMeter { get; set; }
		public double MaxTurnCost { get; set; }
		public Dictionary<int, double> CostMultiplierPerRoadType { get; set; }

		/*
		 * Tuning that can be performed by the user: extra "cost multiplier" for switching from private road type to a "transport road" type (motorway, main road, etc.).
		 */
		public double SwitchingToTransportCostMultiplier { get; set; } = 1;

		/*
		 * Which roads should "ignore" the cost multiplier (e.g. cost multiplier for switching from essential road to non-essential one).
		 */
		public IEnumerable<int> RoadsWithIgnoredCostMultiplier { get; set; } = new HashSet<int>();

		/*
		 * The function cost(angle in degrees). Parameters are:
		 *   - angle, in degrees;
		 *   - fromRoad: the road we are switching from (null for the starting point).
		 *   - toRoad: the road we are switching to (null for the ending point).
		 */
		public CalcTurnCostDelegate CalcTurnCost { get; set; }
		public delegate double CalcTurnCostDelegate(double angle, GraphRoad fromRoad = null, GraphRoad toRoad = null);

		public ShortestPathCostModel(CalcTurnCostDelegate turnCostFunction = null)
		{
			CalcTurnCost = turnCostFunction ?? CalcTurnCostDefault;
		}

		public static ShortestPathCostModel CreateFromShortestPathObjective(RoadGraph.eShortestPathObjective shortestPathObjective)
		{
			ShortestPathCostModel costModel = new ShortestPathCostModel();
			switch (shortestPathObjective)
			{
				case RoadGraph.eShortestPathObjective.SP_OPTIMIZE_LENGTH: costModel.CostPerMeter = 1; break;
				case RoadGraph.eShortestPathObjective.SP_OPTIMIZE_TIME: costModel.CostPerSecond = 1; break;
			}
			// Only one of CostPerSecond and CostPerMeter is set, so the other term is zero. For
			// time the cap is 1 * 3600 / 6 = 600 (ten minutes); for length it is 1 * 5000 = 5000
			// (five kilometres). With any other objective both terms are 0, so MaxTurnCost is 0.
			costModel.MaxTurnCost = System.Math.Max(costModel.CostPerSecond * 3600 / 6, costModel.CostPerMeter * 5000);
			return costModel;
		}

		/// <summary>
		/// Expects comma-separated "type = multiplier" pairs. A pair without "=" or with a
		/// non-numeric part throws, and a repeated type keeps its last value. The dictionary is
		/// replaced as a whole, never merged.
		/// </summary>
		public void SetCostMultiplierPerRoadTypeFromString(string costMultiplierPerRoadTypeString)
		{
			// Syntax is: "2 = 10.0, 3 = 1.0, 4 = 3.2"
			Dictionary<int, double> multipliers = new Dictionary<int, double>();
			string[] mtArray = costMultiplierPerRoadTypeString.Split(',');
			foreach(var mtString in mtArray)
			{
				string[] keyValue = mtString.Split('=');
				// The invariant culture is used so that "3.2" parses the same way whatever the
				// device locale is.
				multipliers[int.Parse(keyValue[0])] = double.Parse(keyValue[1], System.Globalization.NumberFormatInfo.InvariantInfo);
			}
			CostMultiplierPerRoadType = multipliers;

		}

		private double CalcTurnCostDefault(double angle /* in degrees */, GraphRoad fromRoad = null, GraphRoad toRoad = null)
		{
			/*cost should be convex from 0 but quickly decrease to zero after angle > ~90 degrees (see https://en.wikipedia.org/wiki/Gaussian_function#Two-dimensional_Gaussian_function)		*/
			double g = MaxTurnCost * System.Math.Pow(System.Math.E, -(0.0025 * (-180 + angle ) * (-180 + angle)));

			return g;
		}

		/// <summary>
		/// timeInSecondsWithoutAcceleration carries the multiplier so that acceleration time is
		/// always charged at its plain rate.
		/// </summary>
		public double CalcCost(double lengthInMeters, double timeInSeconds, double timeInSecondsWithoutAcceleration, int? roadType, double? turnAngle = null, GraphRoad fromRoad = null, GraphRoad toRoad = null)
		{
			double cost_multiplier = 1;
			// TryGetValue sets cost_multiplier to 0 when the type is missing, so the reset to 1
			// below is required. Without it, an unlisted road type would earn a reward. Roads in
			// the ignored set also use 1 even when their type is listed.
			if ((roadType.HasValue && CostMultiplierPerRoadType != null && !CostMultiplierPerRoadType.TryGetValue(roadType.Value, out cost_multiplier))
					|| (toRoad != null && RoadsWithIgnoredCostMultiplier.Contains(toRoad.iId))
				)
			/*
			 We are moving on a road with no cost multiplier -> don't penalize or reward.
			*/
			{
				cost_multiplier = 1;
			}

			double turn_cost = 0;
			if (turnAngle != null)
			{
				turn_cost = CalcTurnCost(turnAngle.Value, fromRoad, toRoad);
			}
			// Example: 100 m, 10 s, multiplier 2, CostPerMeter 1, CostPerSecond 0, no turn. The
			// cost is 100 * 1 * 2 + 0 = 200. A multiplier below 1 on the time term lowers the cost
			// without changing the length term's base rate.
			var cost = lengthInMeters * CostPerMeter * cost_multiplier + timeInSeconds * CostPerSecond + timeInSecondsWithoutAcceleration * CostPerSecond * (cost_multiplier - 1)
				/* Normal case: Cost will be positive, and will represent the actual cost */

				/* Incentive case: (cost_multiplier - 1) is negative, making this term negative. + Positive result: reward */
				/* Penalty case: cost_multiplier > 1, cost accordingly increased, positive result: penalty */

				/* Acceleration is ignored: (cost_multiplier - 1) is multiplied by the time without acceleration */
				+ turn_cost;
			return cost;
		}

		/*
		 * Extra cost only. This is still a valid cost to be used for path finding.
		 */
		public double CalcExtraCostOnly(double lengthInMeters, double timeInSecondsWithoutAcceleration, int? roadType, double? turnAngle = null, GraphRoad fromRoad = null, GraphRoad toRoad = null, bool considerTurnCost = true)
		{
			double cost_multiplier = 1;
			if ((roadType.HasValue && CostMultiplierPerRoadType != null && !CostMultiplierPerRoadType.TryGetValue(roadType.Value, out cost_multiplier))
					|| (toRoad != null && RoadsWithIgnoredCostMultiplier.Contains(toRoad.iId))
				)
			/*
			 We are moving on a road with no cost multiplier -> don't penalize or reward.
			*/
			{
				cost_multiplier = 1;
			}
			double turn_cost = 0;
			if (turnAngle != null && considerTurnCost)
			{
				turn_cost = CalcTurnCost(turnAngle.Value, fromRoad, toRoad);
			}
			// Only the deviation caused by the multiplier is returned, plus the turn cost. A
			// multiplier of 1 with no turn gives 0, and a multiplier below 1 gives a negative
			// value.
			var cost = ((lengthInMeters * CostPerMeter + timeInSecondsWithoutAcceleration * CostPerSecond) * (cost_multiplier - 1) /* Incentive: negative term. Penalty: positive term */
						+ turn_cost /* Cost to turn */
					   );
			return cost;
		}
	}
}
