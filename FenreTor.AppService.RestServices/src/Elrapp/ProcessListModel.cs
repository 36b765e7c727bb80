using System;
using System.Collections.Generic;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable] // Making this model serializable is a way around some other problem.
    public class ProcessListModel
    {
        /// <summary>
        /// Processes is a nested type, so it is referenced as ProcessListModel.Process.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Process> Processes { get; set; }

        [Serializable] // Making this model serializable is a way around some other problem.
        public class Process
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
        }
    }
}
