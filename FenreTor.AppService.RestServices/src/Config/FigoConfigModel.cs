/*
 * Configuration listing selectable bitumen materials, saved to and loaded from a JSON file with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace FenreTor.AppService.RestServices.Config
{
    public class FigoConfigModel
    {
        public List<BitumenMaterialModel> SelectableBitumenMaterials { get; set; }

        public FigoConfigModel()
        {
            // Starting with an empty list means a fresh instance serializes as an empty array
            // rather than null.
            SelectableBitumenMaterials = new List<BitumenMaterialModel>();
        }

        public void SaveJson(string path)
        {
            string json = JsonConvert.SerializeObject(this);
            File.WriteAllText(path, json);
        }

        public static FigoConfigModel OpenJson(string path)
        {
            // A missing file returns null instead of throwing, so callers must check for null.
            if (!File.Exists(path))
                return null;

            string json = File.ReadAllText(path);
            FigoConfigModel config = JsonConvert.DeserializeObject<FigoConfigModel>(json);

            return config;
        }
    }

    public class BitumenMaterialModel
    {
        public string DisplayName { get; set; }
        public int Value { get; set; }
    }
}
