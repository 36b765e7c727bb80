/*
 * Records forbidden turns from one road id to another, each tagged with two direction bits, and
 * answers whether a turn at a shared node is barred. AddMapping fills a two-level concurrent
 * dictionary keyed by the from road id and then the to road id. TurnIsAllowed reads it back
 * through GetDirectionBitsBetweenRoads.
 */
namespace CytaRix.GIS
{
	using System.Linq;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	public class AdditionalForbiddenTurns
	{
		private readonly IDictionary<int /* fromRoad Id */, IDictionary<int /* toRoad Id */, byte>> dict = new ConcurrentDictionary<int, IDictionary<int, byte>>();

		public bool GetDirectionBitsBetweenRoads(int fromRoad, int toRoad, out byte directionBits)
		{
			directionBits = 0;
			return dict.TryGetValue(fromRoad, out IDictionary<int, byte> directionBitsByToRoad) && directionBitsByToRoad.TryGetValue(toRoad, out directionBits);
		}

		public void AddMapping(int fromRoad, int toRoad, bool fromIsForward, bool toIsForward) // Direction bits: fromForward (0b10), toForward (0b01)
		{
			byte directionBits = (byte)(
				(fromIsForward ? 0b10 : 0) |
				(toIsForward ? 0b01 : 0)
				);
			if (!dict.TryGetValue(fromRoad, out var directionBitsByToRoad))
			{
				directionBitsByToRoad = new ConcurrentDictionary<int, byte>();
				dict[fromRoad] = directionBitsByToRoad;
			}
			// A second mapping for the same pair of roads replaces the earlier bits.
			directionBitsByToRoad[toRoad] = directionBits;
		}

		public bool TurnIsAllowed(GraphRoad fromRoad, GraphRoad toRoad, int sharedNode)
		{
			if (GetDirectionBitsBetweenRoads(fromRoad.iId, toRoad.iId, out byte directionBits))
			{
				bool fromIsForward = (directionBits & 0b10) > 0;
				bool toIsForward = (directionBits & 0b01) > 0;
				// The turn is barred only when the from road ends at the shared node in its stored
				// direction and the to road starts there. For example, bits 0b10 with sharedNode
				// equal to both fromRoad.iToNode and toRoad.iToNode returns false.
				if ((fromIsForward && sharedNode == fromRoad.iToNode)
					|| (!fromIsForward && sharedNode == fromRoad.iFromNode)
					)
				{
					if ((toIsForward && sharedNode == toRoad.iFromNode)
						|| (!toIsForward && sharedNode == toRoad.iToNode)
						)
					{
						return false;
					}
				}
			}
			return true;
		}

		public bool Any() => dict.Any();
	}
}
