/// <summary>
/// GPX 1.1 track segment: track points that are logically connected in order.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public partial class trksegType {
    
    private wptType[] trkptField;
    
    [System.Xml.Serialization.XmlElementAttribute("trkpt")]
    public wptType[] trkpt {
        get {
            return this.trkptField;
        }
        set {
            this.trkptField = value;
        }
    }
}
