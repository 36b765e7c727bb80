/// <summary>
/// GPX 1.1 track: an ordered list of track segments.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public partial class trkType {
    
    private trksegType[] trksegField;
    
    [System.Xml.Serialization.XmlElementAttribute("trkseg")]
    public trksegType[] trkseg {
        get {
            return this.trksegField;
        }
        set {
            this.trksegField = value;
        }
    }
}
