using System;
using System.Collections.Generic;
using CytaRix.Serialization;

namespace CytaRix.GIS
{
	public class ShortestPathVehicleAttributes
	{
		/// <summary>
		/// How fast does the vehicle go, in km per hour. Different from graph velocity and from speed limitation, which imposed by the law.
		/// </summary>
		public ushort? MaxVelocity { get; set; }
		public ushort? Width { get; set; }
		public ushort? Length { get; set; }
		public ushort? Weight { get; set; }
		public ushort? Height { get; set; }

		public bool RoadIsAllowed(GraphRoad road)
		{
			// A limit of 0 means the road has no limit, so it is treated as ushort.MaxValue. A
			// vehicle dimension left unset counts as 0 and always passes.
			var roadWidth  = road.wMaxVehicleWidth  > 0 ? road.wMaxVehicleWidth  : ushort.MaxValue;
			var roadLength = road.wMaxVehicleLength > 0 ? road.wMaxVehicleLength : ushort.MaxValue;
			var roadWeight = road.wMaxVehicleGrossWeight > 0 ? road.wMaxVehicleGrossWeight : ushort.MaxValue;
			var roadHeight = road.wMaxVehicleHeight > 0 ? road.wMaxVehicleHeight : ushort.MaxValue;
			return (Width ?? 0) <= roadWidth &&
				   (Length ?? 0) <= roadLength &&
				   (Weight ?? 0) <= 100 * roadWeight && /*Value in KILOGRAMS */
				   (Height ?? 0) <= roadHeight;
		}

		public Dictionary<int, double> MaxVelocityPerRoadClass { get; set; } = new Dictionary<int, double>();

		/// <summary>
		/// The speed can only be lowered here, first by the road-class cap and then by the
		/// vehicle's own maximum.
		/// </summary>
		public float GetVelocityOnRoad(GraphRoad road, float speed)
		{
			// Don't exceed maximum velocity due to road class or vehicle capability.
			double maxVelocityOnRoadClass = 0;
			if (MaxVelocityPerRoadClass?.TryGetValue(road.iType, out maxVelocityOnRoadClass) == true)
			{
				speed = Math.Min(speed, (float)maxVelocityOnRoadClass);
			}
			if (MaxVelocity.HasValue)
			{
				speed = Math.Min(speed, MaxVelocity.Value);
			}
			return speed;
		}
	}
}
