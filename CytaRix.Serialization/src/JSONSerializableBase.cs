using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;

namespace CytaRix.Serialization
{
    //the ParameterExcluder class and its default instance is defined in JSON_CONTRACT_RESOLVERS.cs
    //the PrivateSetPropertyIncluder class and its default instance is defined in JSON_CONTRACT_RESOLVERS.cs

    public class JSONSerializableBase
    {
        //when set, this will be the parameter excluder to use during serialization
        private ParameterExcluder overriddenParameterExcluder = null;
        //when called, will set this instance's parameter excluder to one that excludes the given parameters and the base exluded parameters
        protected void ExcludeParametersFromJsonSerialization(IEnumerable<string> parameters)
        {
            // Created lazily per instance and built with the same base exclusion as the shared
            // default, so that field stays excluded.
            overriddenParameterExcluder = overriddenParameterExcluder ?? new ParameterExcluder(new List<string>() { "overriddenParameterExcluder" });
            overriddenParameterExcluder.ExcludeParameters(parameters);
        }

        //defines how to serialize this object to JSON
        public string SerializeJson(List<string> serializationErrors = null)
        {
            //set our serialization setting to use our custom contract resolver
            JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = overriddenParameterExcluder ?? ParameterExcluder.DefaultParameterExcluder.Value };
            if (serializationErrors != null)
            {
                //if we want to record serializationErrors, set that up in the settings as well.
                settings.Error = (sender, args) =>
                {
                    // When a list is passed, errors are recorded and skipped, so the output can be
                    // partial JSON and not an exception.
                    serializationErrors.Add(args.ErrorContext.Error.Message);
                    args.ErrorContext.Handled = true;
                };
            }
            return JsonConvert.SerializeObject(this, Formatting.None, settings);
        }

        //converts JSON to an object
        public static T FromJSON<T>(string json) where T : JSONSerializableBase
        {
            if (json == null)
            {
                // Null input gives null without an error; an empty string reaches the
                // deserializer.
                return default(T);
            }

            //the contract resolver used for deserialization
            //its purpose is to include properties with private (and default) setters
            JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = PrivateSetPropertyIncluder.DefaultPrivateSetPropertyIncluder.Value };

            List<string> deserializationErrors = new List<string>();
            settings.Error = (sender, args) =>
            {
                deserializationErrors.Add(args.ErrorContext.Error.Message);
                args.ErrorContext.Handled = true;
            };

            //the actual object representation of the JSON
            T jsonDeserialized = JsonConvert.DeserializeObject<T>(json, settings);
            // Errors are marked handled while parsing so every message is gathered, then they are
            // reported together in one exception.
            if (deserializationErrors.Any())
            {
                throw new JSONDeserializationException("Could not deserialize object", deserializationErrors);
            }

            return jsonDeserialized;
        }

        //try to parse any string that may be serialized valid json to a valid object.
        //if the deserialization fails for any reason, it will
        //just return false.
        public static bool TryParseToJson<T>(string json, out T obj) where T : JSONSerializableBase
        {
            try
            {
                obj = FromJSON<T>(json);
                // A JSON "null" literal gives false even though no error occurred.
                return obj != null;
            }
            catch
            {
                obj = null;
                return false;
            }
        }
    }
}
