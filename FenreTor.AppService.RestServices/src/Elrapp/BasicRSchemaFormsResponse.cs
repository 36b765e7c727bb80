/*
 * Reply that carries a list of the lightweight form summaries used for list views.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class BasicRSchemaFormsResponse : AppServiceResponse
    {
        public List<BasicRSchemaFormModel> BasicModels { get; set; }
    }
}
