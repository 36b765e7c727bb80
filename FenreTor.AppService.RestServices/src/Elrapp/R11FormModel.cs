/*
 * Defines the landslide (R11) form and its closure entries. Both constructors forward to
 * RSchemaFormBaseModel, and the parameterised one fixes the type as RSchemaType.R11. Lookup fields
 * hold ints that are matched against lists in R11MetadataModel. A form can hold many
 * R11ClosureModel items, and each item has its own from and to positions.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class R11FormModel : RSchemaFormBaseModel
    {
        /// <summary>
        /// Parameterless constructor; it leaves every value to the base defaults.
        /// </summary>
        public R11FormModel() : base() { }

        /// <summary>
        /// subject defaults to null and forEdit to false; both go straight to the base, together
        /// with RSchemaType.R11.
        /// </summary>
        public R11FormModel(int contractId, string userName, string subject = null, bool forEdit = false)
            : base(contractId, userName, subject, forEdit, RSchemaType.R11)
        { }

        public int? SchemeTypeId { get; set; }
        public string AdditionalInformation { get; set; }
        public string Location { get; set; }
        public DateTime? LandSlideDate { get; set; }
        public int? LaneId { get; set; }
        public int? EstimatedVolume { get; set; }
        public int? LandslideMassTypeId { get; set; }
        public int? HeightDifferenceTypeId { get; set; }
        public int? AreaTypeId { get; set; }
        public int? BlockedRoadLengthTypeId { get; set; }
        public int? LandslideCauseId { get; set; }
        public int? LandslideTypeId { get; set; }
        /// <summary>
        /// Read-only alias; it always returns LocationShortFormFrom, so setting that property
        /// changes this one too.
        /// </summary>
        public string LocationShortForm { get { return LocationShortFormFrom; } }

        // FROM - Can be the only reference. Name doesnt't make much sense then.
        public double PositionFromNS { get; set; }
        /// <summary>
        /// The positions are non-nullable doubles, so an unset position reads as 0 rather than
        /// null.
        /// </summary>
        public double PositionFromEW { get; set; }
        public string LocationShortFormFrom { get; set; }

        // TO
        public double PositionToNS { get; set; }
        public double PositionToEW { get; set; }
        public string LocationShortFormTo { get; set; }

        /// <summary>
        /// Holds ids of the chosen damage types; it is null until assigned.
        /// </summary>
        public IEnumerable<int> DamageTypeIds { get; set; }

        public int? ClosureStatusId { get; set; }

        /// <summary>
        /// A form can list many closures; the property is null unless assigned.
        /// </summary>
        public IEnumerable<Elrapp.R11ClosureModel> Closures { get; set; }
    }

    /// <summary>
    /// One closure period with its own from and to road positions; the type and direction values
    /// keep display text beside their ids.
    /// </summary>
    [Serializable]
    public class R11ClosureModel
    {
        public DateTime? ClosedDateFrom { get; set; }
        public DateTime? ClosedDateTo { get; set; }
        public int? ClosureTypeId { get; set; }
        public int? ClosureDirectionTypeId { get; set; }
        public double PositionFromNS { get; set; }
        public double PositionFromEW { get; set; }
        public string LocationShortFormFrom { get; set; }
        public double PositionToNS { get; set; }
        public double PositionToEW { get; set; }
        public string LocationShortFormTo { get; set; }
        public string ClosureTypeValue { get; set; }        
        public string ClosureDirectionTypeValue { get; set; }
        /// <summary>
        /// A Guid that is left unset stays Guid.Empty.
        /// </summary>
        public Guid TempId { get; set; }
    }
}
