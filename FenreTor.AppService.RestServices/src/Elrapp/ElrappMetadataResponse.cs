/*
 * Reply with metadata for each form type, keyed by int in three dictionaries: R2, R5 and R11.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ElrappMetadataResponse : AppServiceResponse
    {
        public Dictionary<int, R2MetadataModel> R2MetaDatas { get; set; }
        public Dictionary<int, R5MetadataModel> R5MetaDatas { get; set; }
        public Dictionary<int, R11MetadataModel> R11Metadatas { get; set; }
    }
}
