using fastJSON;

namespace Mineria.Network
{
    /// <summary>
    /// Base for request bodies. fastJSON writes Signature under the key ZZ.
    /// </summary>
    public class BaseRequest
    {
        // The 'signature' of this request
        [SerializedName("ZZ")]
        public string Signature;
    }
}
