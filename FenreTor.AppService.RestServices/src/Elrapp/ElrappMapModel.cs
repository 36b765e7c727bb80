/*
 * Map marker data for one form: its id, its nullable NS and EW coordinates and its type string.
 */
using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ElrappMapModel
    {
        public int ElrappRSchemaId { get; set; }

        public double? NS { get; set; }
        public double? EW { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// The only constructor; every field must be given at creation, and coordinates may be
        /// null.
        /// </summary>
        public ElrappMapModel(int id, double? ns, double? ew, string type)
        {
            this.ElrappRSchemaId = id;
            this.NS = ns;
            this.EW = ew;
            this.Type = type;
        }
    }
}
