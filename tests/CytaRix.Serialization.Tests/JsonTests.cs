/*
 * Checks JSONSerializableBase. SerializeJson leaves out the properties named through
 * ExcludeParametersFromJsonSerialization, FromJSON and TryParseToJson read objects back, and
 * deserialization failures are all gathered into
 * JSONDeserializationException.DeserializationErrors rather than stopping at the first one.
 * RedactPropertiesResolver is used through plain JsonConvert settings.
 */
using System.Collections.Generic;
using CytaRix.Serialization;
using Newtonsoft.Json;
using Xunit;

public class JsonTests
{
    public class Driver : JSONSerializableBase
    {
        public string Name { get; set; }
        public string Pin { get; set; }
        public int Group { get; private set; }

        public Driver() { }
        /// <summary>
        /// Exclusion is set per instance in the constructor, so only a Driver built with true omits
        /// Pin; new Driver(false) still writes it, as null when unset.
        /// </summary>
        public Driver(bool bHidePin)
        {
            Group = 3;
            if (bHidePin)
                ExcludeParametersFromJsonSerialization(new[] { "Pin" });
        }
    }

    [Fact]
    public void JsonRoundTripExcludesGivenProperties()
    {
        Driver driver = new Driver(true) { Name = "Åsa", Pin = "1234" };

        string json = driver.SerializeJson();
        Assert.Equal("{\"Name\":\"Åsa\",\"Group\":3}", json);
        Assert.Equal("{\"Name\":null,\"Pin\":null,\"Group\":3}", new Driver(false).SerializeJson());

        Driver back = JSONSerializableBase.FromJSON<Driver>(json);
        Assert.Equal("Åsa", back.Name);
        // Group has a private setter, yet it is expected back as 3 from the JSON.
        Assert.Equal(3, back.Group);

        string redacted = JsonConvert.SerializeObject(new Driver(false) { Pin = "1234" },
            new JsonSerializerSettings { ContractResolver = new RedactPropertiesResolver(new[] { "Pin" }) });
        // A non-null Pin is replaced by the fixed text, not dropped from the output.
        Assert.Contains("\"Pin\":\"Redacted (not null)\"", redacted);
    }

    [Fact]
    public void DeserializationGathersEveryError()
    {
        // Group "x" is not an int and Name [1] is not a string; both errors are listed, in
        // document order.
        JSONDeserializationException ex = Assert.Throws<JSONDeserializationException>(
            () => JSONSerializableBase.FromJSON<Driver>("{\"Group\":\"x\",\"Name\":[1],\"Pin\":\"p\"}"));
        Assert.Contains("Path 'Group'", ex.DeserializationErrors[0]);
        Assert.Contains("Path 'Name'", ex.DeserializationErrors[1]);

        Driver driver;
        Assert.False(JSONSerializableBase.TryParseToJson("{\"Group\":\"x\"}", out driver));
        // JSON null gives no object, so TryParseToJson returns false rather than true with a null
        // driver.
        Assert.False(JSONSerializableBase.TryParseToJson("null", out driver));
        Assert.True(JSONSerializableBase.TryParseToJson("{\"Pin\":\"p\"}", out driver));
        Assert.Equal("p", driver.Pin);
        // A null input gives null rather than an exception.
        Assert.Null(JSONSerializableBase.FromJSON<Driver>(null));
    }
}
