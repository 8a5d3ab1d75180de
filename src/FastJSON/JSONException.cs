using System;

namespace MyAdminApiLib.FastJSON {
    /// <summary>
    /// Error of the JSON layer: malformed JSON, or a value that can't become the asked type.
    /// </summary>
    [Serializable]
    public class JSONException : Exception
    {
        public JSONException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
