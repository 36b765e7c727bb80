using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace CytaRix.Serialization
{
    //resolver for excluding any specified parameters from serialization
    class ParameterExcluder : DefaultContractResolver
    {
        //A hashset containing the parameters that should not be serialized
        private HashSet<string> excludedParameters = new HashSet<string>();

        public ParameterExcluder(IEnumerable<string> excludedParameters)
        {
            ExcludeParameters(excludedParameters);
        }

        //Adds any parameters to exclude from serialization to excludedParameters
        public void ExcludeParameters(IEnumerable<string> parameters)
        {
            foreach(string parameter in parameters)
            {
                excludedParameters.Add(parameter);
            }
        }

        //modifies the properties to exclude the specified properties
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
            // Names are compared against the JSON property name, so a property renamed with an
            // attribute has to be excluded by its JSON name.
            properties = properties.Where(p => !excludedParameters.Contains(p.PropertyName)).ToList();
            return properties;
        }

        /// <summary>
        /// The default always drops "overriddenParameterExcluder" so the per-instance resolver
        /// field on JSONSerializableBase is kept out of the output.
        /// </summary>
        public static readonly Lazy<ParameterExcluder> DefaultParameterExcluder = new Lazy<ParameterExcluder>(() => new ParameterExcluder(new List<string>() { "overriddenParameterExcluder" }));
    }

    /*resolver for including some properties that have a private or protected setter.
     * Normally, these would be omitted from serialization unless they are specified
     * with a special attribute.
     */
    class PrivateSetPropertyIncluder : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);
            if (!prop.Writable)
            {
                // Read-only properties become writable only when a setter of any visibility
                // exists; get-only properties stay skipped.
                prop.Writable = MemberInfoExtensions.IsPropertyWithSetter(member);
            }
            return prop;
        }

        public static readonly Lazy<PrivateSetPropertyIncluder> DefaultPrivateSetPropertyIncluder = new Lazy<PrivateSetPropertyIncluder>( () => new PrivateSetPropertyIncluder());
    }

    //resolver that redacts any properties in a list
    public class RedactPropertiesResolver : DefaultContractResolver
    {
        //represents a converter that reports the objecto to be redacted from the serialization
        private class JsonRedactedConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                // Never consulted, because the converter is attached straight to one property
                // instead of being registered.
                throw new InvalidOperationException();
            }

            //reading the value of a redacted object will cause an error
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotImplementedException();
            }

            //writes the value of a redacted object
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // The placeholder is written only for non-null values; null values skip the
                // converter and stay null.
                writer.WriteValue("Redacted (not null)");
            }
        }
        //a hashset containing the property names for properties that needs to be redacted
        private readonly HashSet<string> redactedProperties;

        public RedactPropertiesResolver(IEnumerable<string> propNamesToRedact)
        {
            redactedProperties = new HashSet<string>(propNamesToRedact);
        }

        //modifies the json properties with redacted objects where needed
        protected override JsonProperty CreateProperty(MemberInfo member,MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);
            if (redactedProperties.Contains(prop.PropertyName))
            {
                // Redacted output cannot be read back, because ReadJson throws.
                prop.Converter = new JsonRedactedConverter();
            }
            return prop;
        }

    }
}
