using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    // Only used when displaying a list of RSchemas, to minimize traffic.
    public class BasicRSchemaFormModel
    {
        /// <summary>
        /// Type is kept as a string. The Distance, ExistLocally and Downloading values look like
        /// client-side list state.
        /// </summary>
        public int Id { get; set; }
        public string Type { get; set; } // Not using enum like in Server because serialization issues on client.
        public string Subject { get; set; }
        public DateTime? CreatedTime { get; set; }
        public double? EW { get; set; }
        public double? NS { get; set; }
        public double Distance { get; set; }
        public int ActionPointId { get; set; }
        public bool ExistLocally { get; set; }
        public bool Downloading { get; set; }
    }
}
