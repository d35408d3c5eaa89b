/*
 * Wraps any result in an envelope with result, message and success, written under lower-case JSON
 * keys. The three factories differ only in which fields they set.
 */
using Newtonsoft.Json;

namespace MelsaFen.Model.Api
{
    public class ResponseModel<T>
    {
        [JsonProperty("result")]
        public T Result { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Success comes from the caller, so a response marked as failed can still carry a Result.
        /// </summary>
        public static ResponseModel<T> GetResponse(T obj, bool success, string message = "")
        {
            return new ResponseModel<T>()
            {
                Result = obj,
                Success = success,
                Message = message
            };
        }

        /// <summary>
        /// obj is dynamic, so its conversion to T happens at run time: a value of the wrong type
        /// throws a RuntimeBinderException here instead of failing to compile.
        /// </summary>
        public static ResponseModel<T> GetSuccess(dynamic obj, string message = "")
        {
            return new ResponseModel<T>()
            {
                Result = obj,
                Success = true,
                Message = message
            };
        }

        /// <summary>
        /// Result stays at default(T), which is null for reference types.
        /// </summary>
        public static ResponseModel<T> GetError(string message = "")
        {
            return new ResponseModel<T>()
            {
                Success = false,
                Message = message
            };
        }
    }
}
