/*
 * Wraps a payload in Data and Meta, both of type T, so data and metadata must share one type, and
 * no JSON attributes rename them. GetResponse and GetSuccess build identical objects. GetError
 * sets only Meta and leaves Data at default(T), which is null for reference types.
 */
namespace MelsaFen.Model.Api
{
    public class OrdeResponseModel<T>
    {
        public T Data { get; set; }

        public T Meta { get; set; }

        public static OrdeResponseModel<T> GetResponse(T obj, T obj2)
        {
            return new OrdeResponseModel<T>()
            {
                Data = obj,
                Meta = obj2
            };
        }

        public static OrdeResponseModel<T> GetSuccess(T obj, T obj2)
        {
            return new OrdeResponseModel<T>()
            {
                Data = obj,
                Meta = obj2
            };
        }

        public static OrdeResponseModel<T> GetError(T obj2)
        {
            return new OrdeResponseModel<T>()
            {
                Meta = obj2
            };
        }
    }
}
