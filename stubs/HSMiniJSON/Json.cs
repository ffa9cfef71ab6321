// Stands in for the MiniJSON serializer (namespace HSMiniJSON), handing the work to Newtonsoft.Json.
using Newtonsoft.Json;

namespace HSMiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
