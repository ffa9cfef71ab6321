using fastJSON;

namespace Mineria.Network
{
    /// <summary>
    /// Error payload. Its fields travel under the keys A, B and C.
    /// </summary>
    public class ErrorMessage
    {
        [Transient]
        public const int ERROR_UNKNOWN = 0;
        
        [SerializedName("A")]
        public int Id; // Server Code
        
        [SerializedName("B")]
        public string Message; // Printable error message
        
        [SerializedName("C")]
        public string StackTrace; // Developer stack trace
    }
}
