namespace CytaRix.GIS
{
    /*
     * Class bundling a GraphRoad with travel direction: whether the GraphRoad is being travelled forward (from start to end), or not.
     */
    public class TravelledGraphRoad
    {
        public GraphRoad road;
        /// <summary>
        /// True when the road is travelled from its start node to its end node; false when it is
        /// travelled in reverse.
        /// </summary>
        public bool bForward;
        public int roadIndex;
    }
}
