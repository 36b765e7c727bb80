/*
 * Covers the road graph: linking roads to their end nodes, filling in missing coordinate heights,
 * and converting degree distances to metres. It also tests the shortest-path cost model and
 * per-vehicle road and turn restrictions. ThreeCoordRoad builds one forward-only road over three
 * coordinates, and the tests vary the heights of the last two.
 */
using CytaRix.GIS;
using Xunit;

public class RoadGraphTests
{
    /// <summary>
    /// The road has id 42, joins nodes 5 and 7 and may not be driven backwards; its coordinates sit
    /// at 0, 30 and 40 east.
    /// </summary>
    static RoadGraph ThreeCoordRoad(float middleHeight, float lastHeight)
    {
        var graph = new RoadGraph(false);
        graph.InsertCoord(0, 0, 0f, 0f);
        graph.InsertCoord(1, 1, 30f, 0f);
        graph.InsertCoord(2, 2, 40f, 0f);
        graph.InsertHeight(0, 10f);
        graph.InsertHeight(1, middleHeight);
        graph.InsertHeight(2, lastHeight);
        graph.AddRoad(5, 7, 42, GraphRoad.Flags1.BackwardDirectionIsForbidden, 0f, 0, 2, 0, new GraphRoad { abySpeed = new byte[6], iType = 3 });
        return graph;
    }

    [Fact]
    public void RoadGraphLinksRoadsToNodesAndFillsMissingHeights()
    {
        var graph = ThreeCoordRoad(CommonGraphAndContextMethods.INVALID_HEIGHT, 20f);

        graph.AddRoadsToGraph();
        graph.SetAllIntermediateHeight();

        var road = graph.GetRoad(0);
        // The coordinate count and the largest east-west value come from the coordinates the road
        // spans.
        Assert.Equal(new object[] { 42, 3, 3, 0.1f, 40f, true }, new object[] { road.iId, road.iType, road.iNumberOfCoords, road.fLength, road.fMaxEW, road.IsDirectionalForwards });
        // Each end node lists the road once, paired with the node at its other end; no node 6 is
        // created.
        Assert.Equal(new GraphNode.RoadEndpoint(0, 7), Assert.Single(graph.GetNode(5).ConnectedRoads));
        Assert.Equal(new GraphNode.RoadEndpoint(0, 5), Assert.Single(graph.GetNode(7).ConnectedRoads));
        Assert.Null(graph.GetNode(6));
        Assert.Equal(17.5f, graph.GetHeight(1)); // 30 m behind at 10, 10 m ahead at 20
    }

    [Fact]
    public void GraphHeightAndDistanceRules()
    {
        // No valid height ahead: the middle stays missing.
        var graph = ThreeCoordRoad(CommonGraphAndContextMethods.INVALID_HEIGHT, CommonGraphAndContextMethods.INVALID_HEIGHT);
        graph.SetAllIntermediateHeight();
        Assert.False(graph.HeightIsValid(1));

        double ew = 1, ns = 1;
        // With conversion on at latitude 60, one degree east becomes half the metres per degree,
        // and one degree north stays whole.
        new RoadGraph(true).ConvertCoordinateDistances(ref ew, ref ns, 60);
        Assert.Equal(CommonGraphAndContextMethods.METERS_PER_DEGREE / 2, ew, 6);
        Assert.Equal(CommonGraphAndContextMethods.METERS_PER_DEGREE, ns);
    }

    [Fact]
    public void CostModelChargesByObjectiveRoadTypeAndTurn()
    {
        var model = ShortestPathCostModel.CreateFromShortestPathObjective(RoadGraph.eShortestPathObjective.SP_OPTIMIZE_TIME);
        // Each pair in the string maps a road type to its multiplier: type 2 costs ten times and
        // type 3 half.
        model.SetCostMultiplierPerRoadTypeFromString("2 = 10.0, 3 = 0.5");

        Assert.Equal(7, model.CalcCost(100, 12, 10, 3));      // 12 s, less half of 10 s as reward
        Assert.Equal(12, model.CalcCost(100, 12, 10, 9));     // unlisted type: no multiplier
        Assert.Equal(600, model.CalcCost(0, 0, 0, null, 180)); // full turn-back cost, ten minutes
        // Only the part above the base is returned: 10 s times the multiplier of 10 is 100, and
        // 100 less the 10 s leaves 90.
        Assert.Equal(90, model.CalcExtraCostOnly(100, 10, 2));

        var length = ShortestPathCostModel.CreateFromShortestPathObjective(RoadGraph.eShortestPathObjective.SP_OPTIMIZE_LENGTH);
        length.SetCostMultiplierPerRoadTypeFromString("2 = 10.0");
        length.RoadsWithIgnoredCostMultiplier = new[] { 42 };
        // For the length objective the cost is the 100 m length times 10.
        Assert.Equal(1000, length.CalcCost(100, 12, 10, 2));
        // Road 42 is in the ignore list, so its cost stays at the plain length.
        Assert.Equal(100, length.CalcCost(100, 12, 10, 2, toRoad: new GraphRoad { iId = 42 }));
        Assert.Equal(5000, length.MaxTurnCost);
    }

    [Fact]
    public void RouteRestrictionRules()
    {
        var road = new GraphRoad { iId = 1, iFromNode = 5, iToNode = 7, wMaxVehicleGrossWeight = 120, iType = 2 };
        var next = new GraphRoad { iId = 2, iFromNode = 7, iToNode = 9 };
        var vehicle = new ShortestPathVehicleAttributes { Weight = 12000, Height = 400, MaxVelocity = 70 };
        vehicle.MaxVelocityPerRoadClass[2] = 50;

        Assert.True(vehicle.RoadIsAllowed(road)); // road weight is in 100 kg, no height limit
        vehicle.Weight = 12001;
        Assert.False(vehicle.RoadIsAllowed(road));
        // Type 2 has its own limit of 50; the other road has no class limit and gets the vehicle's
        // 70, even though 90 is offered.
        Assert.Equal(50f, vehicle.GetVelocityOnRoad(road, 90));
        Assert.Equal(70f, vehicle.GetVelocityOnRoad(next, 90));

        var turns = new AdditionalForbiddenTurns();
        turns.AddMapping(1, 2, true, true);
        // The mapping forbids turning from road 1 onto road 2 at node 7, while the reverse turn
        // stays allowed.
        Assert.False(turns.TurnIsAllowed(road, next, 7));
        Assert.True(turns.TurnIsAllowed(next, road, 7));
    }
}
