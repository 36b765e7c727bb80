/*
 * Contract record shown in selection lists; it is marked serializable and has no logic beyond
 * ToString.
 */
using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable] // Making this model serializable is a way around some other problem.
    public class ElrappContractModel
    {
        public int Id { get; set; }
        public string ContractNumber { get; set; }
        public string DisplayName { get; set; }
        public string Area { get; set; }
        public int? StartYear { get; set; }
        public int? EndYear { get; set; }
        public string User { get; set; }
        public string Type { get; set; }
        public bool IsyRoadContract { get; set; }

        /// <summary>
        /// Returns DisplayName unchanged, so a list shows the display name, and shows nothing when
        /// that name is null.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
