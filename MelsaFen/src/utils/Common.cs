/*
 * Adds a generic DeepClone extension that copies any object by round-tripping it through
 * Newtonsoft.Json serialization.
 */
namespace MelsaFen.utils
{
    public static class Common
    {
        public static T DeepClone<T>(this T obj)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(obj));
        }
    }
}
