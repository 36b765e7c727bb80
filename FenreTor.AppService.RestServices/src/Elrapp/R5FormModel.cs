/*
 * Holds the data of an R5 form: where and when damage happened or was discovered, its cost and
 * repair, and lists of culprits and contacts. R5FormModel extends RSchemaFormBaseModel, and its
 * full constructor passes RSchemaType.R5 to the base, so the schema type is set by construction.
 * R5CulpritModel and R5ContactModel are the entries of the two lists. R5MetadataModel holds three
 * lists of ElrappListItemModel, for attachment categories, contact types and repair types, and
 * each list starts empty.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class R5FormModel : RSchemaFormBaseModel
    {

        /// <summary>
        /// The parameterless constructor leaves Culprits and Contacts null and RSchemaType at
        /// Unknown, so code using this path must not assume those values are set.
        /// </summary>
        public R5FormModel()
            : base()
        {

        }
        /// <summary>
        /// Forwards the arguments together with RSchemaType.R5 to the base, then starts both lists
        /// empty so callers can enumerate them at once.
        /// </summary>
        public R5FormModel(int contractId, string userName, string subject = null, bool forEdit = false) : base (contractId, userName, subject, forEdit, RSchemaType.R5)
        {
            this.Culprits = new List<R5CulpritModel>();            
            this.Contacts = new List<R5ContactModel>();
        }

        public string DamageLocation { get; set; }
        public DateTime? DamageDate { get; set; }
        public DateTime? AssumedDamageDateFrom { get; set; }
        public DateTime? AssumedDamageDateTo { get; set; }
        public DateTime? DiscoveredDate { get; set; }
        public string DiscoveredBy { get; set; }
        public bool? CausedBySnowClearance { get; set; }

        public string DamageDescription { get; set; }
        public int? CostInNOK { get; set; }
        public bool? Repaired { get; set; }
        public DateTime? RepairedDate { get; set; }
        public int? RepairTypeId { get; set; }
        public string UnknownCulpritComment { get; set; }

        /// <summary>
        /// Declared as IEnumerable although the constructor assigns List instances, so callers
        /// replace the sequence instead of adding to it.
        /// </summary>
        public IEnumerable<R5CulpritModel> Culprits { get; set; }
        public IEnumerable<R5ContactModel> Contacts { get; set; }
    }

    [Serializable]
    public class R5CulpritModel
    {
        public string VehicleRegistrationNumber { get; set; }
        public string CountryCode { get; set; }
        public string Comment { get; set; }
    }

    [Serializable]
    public class R5ContactModel
    {
        public R5ContactModel()
        {
        }

        public string Department { get; set; }
        public string ContactPersonName { get; set; }
        public string Comment { get; set; }
        public int? ContactTypeId { get; set; }
        public string ContactTypeValue { get; set; }
    }
    [Serializable]
    public class R5MetadataModel
    {
        /// <summary>
        /// Property initializers give each list an empty value under any constructor.
        /// </summary>
        public List<ElrappListItemModel> AttachmentCategories { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> ContactTypes { get; set; } = new List<ElrappListItemModel>();
        public List<ElrappListItemModel> Repairtypes { get; set; } = new List<ElrappListItemModel>();        
    }
}
