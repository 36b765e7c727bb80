using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable] // Making this model serializable is a way around some other problem.
    public class HandlingOfficerGroupModel
    {
        /// <summary>
        /// ToString falls back to "" so a null Name still shows as an empty row.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; } // Like 1-15
        public bool HasElrappContract { get; set; }
        public int? InspectionProcessListId { get; set; }

        /// <summary>
        /// Required for a combobox to display it.
        /// </summary>
        public override string ToString()
        {
            return Name ?? "";
        }
    }
}
