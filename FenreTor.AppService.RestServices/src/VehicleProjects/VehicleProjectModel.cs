/*
 * Vehicle project entries and their list reply. Static helpers read and write a whole list as
 * UTF-8 XML, using one serializer type, List of VehicleProjectModel, so a file written by
 * SaveListToFile is read back by VehicleProjectsFromFile. A missing file reads as null rather than
 * an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace FenreTor.AppService.RestServices.VehicleProjects
{
    public class VehicleProjectModel
    {
        public int ProjectId { get; set; }
        public int ProjectGroupId { get; set; }
        public string ProjectGroupName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Number { get; set; }

        /// <summary>
        /// Returns null when the file does not exist. A byte order mark, if present, overrides the
        /// UTF-8 default, and malformed XML makes Deserialize throw.
        /// </summary>
        public static List<VehicleProjectModel> VehicleProjectsFromFile(string file)
        {
            List<VehicleProjectModel> vehicleProjectsFromFile;
            if (File.Exists(file))
            {
                using (var reader = new StreamReader(file, Encoding.UTF8, true))
                {
                    var serializer = new XmlSerializer(typeof(List<VehicleProjectModel>));
                    vehicleProjectsFromFile = (List<VehicleProjectModel>)serializer.Deserialize(reader);
                }
            }
            else
            {
                return null;
            }

            return vehicleProjectsFromFile; 
        }

        /// <summary>
        /// Deletes any old file and then writes a fresh one; the sequence is turned into a List to
        /// match the serializer type used for reading.
        /// </summary>
        public static void SaveListToFile(IEnumerable<VehicleProjectModel> vehicleProjects, string file)
        {
            File.Delete(file);
            var serializer = new XmlSerializer(typeof(List<VehicleProjectModel>));
            using (TextWriter writer = new StreamWriter(file, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, vehicleProjects.ToList());
                writer.Close();
            }
        }

        public override string ToString()
        {
            // Number "12" with Name "Road" gives "12 - Road". With an empty Name it gives just
            // "12", as with no Name at all.
            return !string.IsNullOrEmpty(Name) ?
                Number + " - " + Name :
                Number;
        }
    }

    /// <summary>
    /// Reply with the available projects and the vehicle's current project id, which may be null.
    /// </summary>
    public class VehicleProjectsResponse : AppServiceResponse
    {
        public List<VehicleProjectModel> Data { get; set; }
        public int? CurrentProjectForVehicle { get; set; }
    }
}
