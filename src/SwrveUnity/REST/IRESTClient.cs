using System;
using System.Collections;
using System.Collections.Generic;

namespace SwrveUnity.REST
{
    // Inteface that defines methods for performing REST requests
    public interface IRESTClient
    {
        IEnumerator Get(string url, Action<RESTResponse> listener);
        /// <summary>
        /// Both return coroutines; results come back through the listener, not a return value.
        /// </summary>
        IEnumerator Post(string url, byte[] encodedData, Dictionary<string, string> headers, Action<RESTResponse> listener);
    }
}
