using System;
using fastJSON;

namespace Mineria.Network
{
    // A bare-to-minimal response object
    // Subclass this to fill in game specific responses
    public class BaseResponse
    {
        /// <summary>
        /// True only for a non-null response with no error. A null response counts as failure.
        /// </summary>
        public static bool SUCCESS(BaseResponse response) 
        {
            return response != null && response.Error == null;
        }

        // Used to communicate application-level errors to the client
        [SerializedName("ERR")]
        public ErrorMessage Error;

        // The UTC time that the server received the request
        [SerializedName("ARR")]
        public DateTime ArrivalTime;
        
        // The UTC time that the server sent this message
        [SerializedName("DPT")]
        public DateTime DepartureTime;
    }  
}
