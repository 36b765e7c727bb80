/*
 * Reply that carries the list of process lists.
 */
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    public class ProcessListsResponse : AppServiceResponse
    {
        public List<ProcessListModel> ProcessLists { get; set; }
    }
}
