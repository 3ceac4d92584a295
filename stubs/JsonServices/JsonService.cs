// Stand-in for the maker's JSON package, CYDAVIK.JsonServices.V1: hands on to Newtonsoft.Json.
using CYDAVIK.JsonServices.V1.Interfaces;
using Newtonsoft.Json;

namespace CYDAVIK.JsonServices.V1.Core
{
    public class JsonService : IJsonService
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
