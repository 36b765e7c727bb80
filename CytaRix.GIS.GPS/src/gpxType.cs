/// <summary>
/// GPX 1.1 root element; only the tracks are kept.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
[System.Xml.Serialization.XmlRootAttribute("gpx", Namespace="http://www.topografix.com/GPX/1/1", IsNullable=false)]
public partial class gpxType {
    
    private trkType[] trkField;
    
    [System.Xml.Serialization.XmlElementAttribute("trk")]
    public trkType[] trk {
        get {
            return this.trkField;
        }
        set {
            this.trkField = value;
        }
    }
}
