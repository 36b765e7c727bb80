/*
 * Defines the R2 form; it forwards construction to the base with RSchemaType.R2 and adds nullable
 * fields for dates, repair state and lookup ids.
 */
using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class R2FormModel : RSchemaFormBaseModel
    {
        /// <summary>
        /// Parameterless constructor; it leaves every value to the base defaults.
        /// </summary>
        public R2FormModel() : base() { }

        public R2FormModel(int contractId, string userName, string subject = null, bool forEdit = false)
            : base(contractId, userName, subject, forEdit, RSchemaType.R2) { }

        // Actual form fields
        public string Location { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// A nullable bool, so "unanswered" (null) is kept apart from false.
        /// </summary>
        public bool? Repaired { get; set; }
        public DateTime? RepairedDate { get; set; }
        public DateTime? PlannedRepairDate { get; set; }
        public int? CauseId { get; set; }
        public int? RepairCategoryId { get; set; }
        /// <summary>
        /// ProcessId, ProcessObjectId and ProcessDeviationId refer to entries in R2ProcessModel and
        /// its nested lists.
        /// </summary>
        public int? ProcessId { get; set; }
        public int? ProcessObjectId { get; set; }
        public int? ProcessDeviationId { get; set; }
    }    
}
