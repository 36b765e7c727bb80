/*
 * Defines the selectable R11 metadata: flat lists of id and value items, plus landslide types that
 * carry their own causes and valid area and height-difference ids. Every list starts empty, so
 * reading one needs no null check unless it is later set to null.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class R11MetadataModel
    {
        /// <summary>
        /// Each landslide type has its own list of causes, which is separate from the flat lists
        /// below.
        /// </summary>
        public List<LandSlideTypeModel> LandSlideTypes { get; set; } = new List<LandSlideTypeModel>();
        public List<ElrappListItemModel> BlockedRoadLengthTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> HeightDifferenceTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> DamageTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> AreaTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> ClosureTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> ClosureDirectionTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> LandslideMassTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> SchemeTypeValues { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> LaneValues { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> ClosureStatusValues { get; set; } = new List<ElrappListItemModel>();
    }

    /// <summary>
    /// A landslide type with nested causes and two id lists, ValidAreaTypeIds and
    /// ValidHeightDifferenceIds.
    /// </summary>
    [Serializable]
    public class LandSlideTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<ElrappListItemModel> Causes { get; set; } = new List<ElrappListItemModel>();
        /// <summary>
        /// These hold ints that refer to the ids in AreaTypes and HeightDifferenceTypes; they start
        /// empty.
        /// </summary>
        public List<int> ValidAreaTypeIds { get; set; } = new List<int>();
        public List<int> ValidHeightDifferenceIds { get; set; } = new List<int>();

        /// <summary>
        /// Returns Name, so a list shows the name, and shows nothing when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
