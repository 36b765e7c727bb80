/// <summary>
/// Type of GPS fix.
/// none means GPS had no fix.
/// To signify "the fix info is unknown", leave out fixType entirely.
/// 
/// pps = military signal used.
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.topografix.com/GPX/1/1")]
public enum fixType {
    
    none,
    
    [System.Xml.Serialization.XmlEnumAttribute("2d")]
    Item2d,
    
    [System.Xml.Serialization.XmlEnumAttribute("3d")]
    Item3d,
    
    dgps,
    
    pps,
}
