/*
 * Describes a handling officer group and the response that returns a list of such groups.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.ActionPoints
{
    [Serializable]
    public class HandlingOfficerGroupModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool HasElrappContract { get; set; }
        public int? InspectionProcessListId { get; set; }
        /// <summary>
        /// Returns an empty string when Name is null, so ToString never yields null for this model.
        /// </summary>
        public override string ToString()
        {
            return Name ?? "";
        }
    }
    public class HandlingOfficerGroupsResponse : AppServiceResponse
    {
        public List<HandlingOfficerGroupModel> HandlingOfficerGroups { get; set; }
    }
}
