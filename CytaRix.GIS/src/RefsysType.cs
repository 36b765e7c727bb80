using System;

namespace CytaRix.GIS
{
    /// <summary>
    /// Enum with all coordinate systems supported by the CytaRix.GIS library
    /// </summary>
    public enum RefsysType
    {
        REFSYS_NONE				= 0,	/* No geo-reference don't use			*/

        REFSYS_RT90_75_GON_V	= 1,	/* RT-90, 2.5 gon V (EUREF follows)		*/
        REFSYS_RT90_50_GON_V	= 2,	/* RT-90, 5.0 gon V						*/
        REFSYS_RT90_25_GON_V	= 3,	/* RT-90, 2.5 gon V						*/
        /// <summary>
        /// This shares value 3 with REFSYS_RT90_25_GON_V, so the two names are interchangeable and
        /// a cast from 3 can show either name.
        /// </summary>
        REFSYS_RT90			    = 3,    /* RT90, 2,5 gon V						*/
        REFSYS_RT90_MAPINFO_STD	= 4,	/* RT-90, 7.5 gon V, correct MapInfo 3	*/
        REFSYS_RT90_0_GON_V	    = 5,	/* RT-90, 0 gon V						*/
        REFSYS_RT90_25_GON_O	= 6,	/* RT-90, 2.5 gon O						*/
        REFSYS_RT90_50_GON_O	= 7,	/* RT-90, 5.0 gon O						*/

        REFSYS_MALMO			= 8,	/* Haresund, Malmo						*/
        REFSYS_SUNDSVALL		= 9,	/* Selsgrund, Sundsvall					*/
        REFSYS_ST74				= 10,	/* Swedish Grid						*/
        REFSYS_HUNG				= 11,	/* Hungarian Grid						*/

        /// <summary>
        /// The segment distance checks in LineString tag their coordinates with this value.
        /// </summary>
        REFSYS_LATLONG			= 12,	/* latitude longitude unit: decimal degrees */
        WGS84					= REFSYS_LATLONG,	/* GPS positions, the same as REFSYS_LATLONG */
        REFSYS_LATNLONG			= 13,	/* latitude longitude unit: decimal nautical miles */
        REFSYS_LATLONGN			= 14,	/* latitude longitude unit: normalized decimal degrees */
        REFSYS_LATNLONGN		= 15,   /* latitude longitude unit: normalized decimal nautical miles */
        
        /// <summary>
        /// These values are stored as ints in Point archives, so existing numbers must not change.
        /// </summary>
        REFSYS_ETRS89			= 16,	/* The standard coordintesystem						*/

        REFSYS_ETRS89_TM_32     = 17,	/* ETRS89 TM Zon 32 (Standard for Utmarkskartan)		*/
        REFSYS_ETRS89_TM_35     = 18,	/* ETRS89 TM Zon 35 (Standard for Matrikelkartan)		*/
        
        REFSYS_SWEREF99_TM		= 19,	/* SWEREF99 TM Zon 14 (central_meridian Swedish standard)		*/
        REFSYS_SWEREF99_12_00	= 20,	/* SWEREF99 Zon 12 central_meridian 12 degrees		*/
        REFSYS_SWEREF99_13_30	= 21,	/* SWEREF99 Zon 13 central_meridian 13.5 degrees	*/
        REFSYS_SWEREF99_15_00   = 22,	/* SWEREF99 Zon 14 central_meridian 15 degrees		*/
        REFSYS_SWEREF99_16_30	= 23,	/* SWEREF99 Zon 15 central_meridian 16.5 degrees  */
        REFSYS_SWEREF99_18_00   = 24,   /* SWEREF99 Zon 16 central_meridian 18 degrees (can vary)	*/

        REFSYS_SWEREF99_14_15	= 25,	/* SWEREF99 Zon 14 central_meridian 14.25 degrees	*/
        REFSYS_SWEREF99_15_45	= 26,	/* SWEREF99 Zon 15 central_meridian 15.75 degrees	*/
        REFSYS_SWEREF99_17_15	= 27,	/* SWEREF99 Zon 16 central_meridian 17.25 degrees	*/
        REFSYS_SWEREF99_18_45	= 28,	/* SWEREF99 Zon 17 central_meridian 18.75 degrees	*/
        REFSYS_SWEREF99_20_15	= 29,	/* SWEREF99 Zon 18 central_meridian 20.2  degrees	*/
        REFSYS_SWEREF99_21_45	= 30,	/* SWEREF99 Zon 19 central_meridian 21.8  degrees	*/
        REFSYS_SWEREF99_23_15	= 31	/* SWEREF99 Zon 20 central_meridian 23.25 degrees	*/
        
    }
}
