/*
 * Settings read from an XML string. SettingsFromConfig returns null on any failure, and flags
 * missing from the XML stay false as the constructor sets them.
 */
namespace PelmeRia.Data {
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlType("PelmeRiaSettings")]
    public class PelmeRiaSettings {
        public string GoogleCloudMessagingSenderId { get; set; }
        public bool QuickMode { get; set; }
        public bool Vido { get; set; }

        public PelmeRiaSettings() {
            QuickMode = false;
            Vido = false;
        }
        
        public static PelmeRiaSettings SettingsFromConfig(string strSettings) {
            try {
                using (TextReader sr = new StringReader(strSettings)) {
                    XmlSerializer ser = new XmlSerializer(typeof(PelmeRiaSettings));

                    // DtdProcessing.Prohibit and a null resolver make a document with a DOCTYPE
                    // fail, which also ends in null.
                    PelmeRiaSettings settings = (PelmeRiaSettings)ser.Deserialize(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

                    sr.Close();

                    return settings;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
