/*
 * Common fields for the R-schema forms: contract, user, subject, location, links to an action
 * point and an inspection, and lists of files to add and attachments to remove. Subclasses such as
 * R5FormModel call the five-argument constructor to fix their schema type. RSchemaFormModelWrapper
 * pairs a schema type with a form model held as a JSON string.
 */
using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class RSchemaFormBaseModel
    {       
        /// <summary>
        /// Files and AttachmentsToRemove use property initializers, so they start empty under
        /// either constructor.
        /// </summary>
        public List<RSchemaFormFileModel> Files { get; set; } = new List<RSchemaFormFileModel>();

        public List<int> AttachmentsToRemove { get; set; } = new List<int>();

        /// <summary>
        /// Leaves RSchemaType at Unknown, ContractId at zero and Uid at Guid.Empty.
        /// </summary>
        public RSchemaFormBaseModel()
        {

        }
        /// <summary>
        /// Sets only the five given fields; Uid, ElrappRSchemaId and the location fields keep their
        /// defaults.
        /// </summary>
        public RSchemaFormBaseModel(int contractId, string userName, string subject, bool forEdit, RSchemaType schemaType)
        {
            this.Subject = subject;
            this.ForEdit = forEdit;
            this.ContractId = contractId;
            this.User = userName;
            this.RSchemaType = schemaType;
        }

        /// <summary>
        /// Indicates whether we are creating a new object, or editing an existing one
        /// </summary>
		public bool ForEdit { get; set; }

        public RSchemaType RSchemaType { get; set; }

        public int ContractId { get; set; }
        [Obsolete("This field is obsolete and only used by < 6.2.4 versions of Figo, retained for backwards compatibility")]
        public string ContractIdentifier { get; set; }
        public string ContractDisplayInfo { get; set; }

        public string Subject { get; set; }
        public string User { get; set; }
        public int ElrappRSchemaId { get; set; }

        public int? ExternalId { get; set; }

        public int? ActionPointId { get; set; }
        public string AssociatedActionPointUid { get; set; }

        public string LocationShortForm { get; set; }
        public double? NS { get; set; }
        public double? EW { get; set; }
        /// <summary>
        /// Uid is a Guid, while AssociatedActionPointUid and InspectionUId are held as strings.
        /// </summary>
        public Guid Uid { get; set; }
        public string InspectionUId { get; set; }
        
    }

    public class RSchemaFormModelWrapper
    {
        public RSchemaType RSchemaType { get; set; }
        public string RSchemaFormModelJson { get; set; }
    }
}
