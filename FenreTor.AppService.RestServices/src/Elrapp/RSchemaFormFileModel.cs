using System;

namespace FenreTor.AppService.RestServices.Elrapp
{
    [Serializable]
    public class RSchemaFormFileModel
    {
        /// <summary>
        /// Client aggregated index of the file
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }
        public string Extension { get; set; }
        public string Mimetype { get; set; }
        public string CachePath { get; set; }
        /// <summary>
        /// Holds the whole file in memory; Size is set separately and is not checked against this
        /// array's length.
        /// </summary>
        public byte[] FileData { get; set; }
        /// <summary>
        /// Is the file new
        /// </summary>
        public bool New { get; set; }
        public int? AttachmentCategoryId { get; set; }
    }
}
