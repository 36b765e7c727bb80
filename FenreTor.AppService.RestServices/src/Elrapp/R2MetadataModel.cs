/*
 * Lookup lists for the R2 form. Each process carries its own object and deviation lists, so a
 * chosen process decides which of those lists apply. Every list starts empty.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class R2MetadataModel
    {
        public List<R2ProcessModel> Processes { get; set; } = new List<R2ProcessModel>();
        public List<ElrappListItemModel> Causes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> RepairCategories { get; set; } = new List<ElrappListItemModel>();
    }

    [Serializable]
    public class R2ProcessModel
    {
        public int? Id { get; set; }
        public string ProcessNumber { get; set; }
        public string ProcessName { get; set; }
        public string ProcessDescription { get; set; }

        /// <summary>
        /// Joins number and description with one space: "12" and "Ditch" give "12 Ditch". A null
        /// part becomes empty, so two nulls give " ".
        /// </summary>
        public override string ToString()
        {
            return ProcessNumber + " " + ProcessDescription;
        }

        public List<ElrappListItemModel> ProcessObjects { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> ProcessDeviations { get; set; } = new List<ElrappListItemModel>();
    }
}
