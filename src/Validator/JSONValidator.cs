/*
 * Checks whether a string parses as a JSON object or a JSON array using Newtonsoft.Json, and
 * returns the parsed token through the out parameter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Vellevia.SharePrint.Services.Validator
{
    public class JSONValidator
    {
        public static bool IsValidJsonForJobj(string str, out JObject jObj)
        {
            jObj = null;
            if (string.IsNullOrWhiteSpace(str))
                return false;
            try
            {
                // Blank input has already been rejected; a JSON array or malformed text throws a
                // JsonException here, which gives false.
                jObj = JsonConvert.DeserializeObject<JObject>(str);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public static bool IsValidJsonForJarray(string str, out JArray jArray)
        {
            jArray = null;
            if (string.IsNullOrWhiteSpace(str))
                return false;
            try
            {
                jArray = JsonConvert.DeserializeObject<JArray>(str);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

    }
}
