using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Web.Script.Serialization;

namespace EMSWrapperProject
{
    /// <summary>
    /// Client of the EMS web services: logs in, creates and searches products and closes the session.
    /// Each reply is given as T: Dictionary&lt;string,object&gt;, String, DataSet or XmlDocument.
    /// </summary>
    public class EMSWrapper<T>
    {
        #region Private members

        private String url;
        private String sessionId;

        #endregion
        #region Public methods
        /// <summary>
        /// Checks the type, keeps the server's base address and logs in.
        /// </summary>
        /// <param name="url">Base address of the EMS server, ending in '/'</param>
        /// <param name="userName">User name to log in with</param>
        /// <param name="password">Password to log in with</param>
        public EMSWrapper(String url, String userName, String password)
        {
            // This runs before the login so that an unsupported T fails before any request is
            // sent.
            EMSUtil.checkForEMSWrapperType(typeof(T));
            this.url = url;
            // If the server refuses the login, the constructor throws EMSException, and no wrapper
            // is returned.
            this.initial_login(userName, password);
        }
        /// <summary>
        /// Creates a product on the EMS server.
        /// </summary>
        /// <param name="product">Product holding productName and productVersion</param>
        /// <returns>Reply of the server, holding the new productId</returns>
        public T createProduct(T product)
        {
            return this.postRequest(EMSURLConstants.CREATE_PRODUCT_URL, new JsonFormatClass<T>().getJsonString(product));
        }
        /// <summary>
        /// Searches the products whose name contains the given text.
        /// </summary>
        /// <param name="productName">Text to search for, empty for all products</param>
        /// <returns>Reply of the server, holding the products found</returns>
        public T searchProducts(String productName)
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["productName"] = productName;
            return this.postRequest(EMSURLConstants.SEARCH_PRODUCT_URL, new JavaScriptSerializer().Serialize(request));
        }
        /// <summary>
        /// Closes the session opened by the login.
        /// </summary>
        /// <returns>Reply of the server</returns>
        public T closeSession()
        {
            return this.postRequest(EMSURLConstants.CLOSESESSION_URL, "{}");
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Logs in and keeps the session id of the reply.
        /// </summary>
        /// <param name="userName">User name to log in with</param>
        /// <param name="password">Password to log in with</param>
        private void initial_login(String userName, String password)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["userName"] = userName;
            request["password"] = password;
            // sessionId is still null here, so postRequest sends the login without a sessionId
            // query.
            Object result = this.postRequest(EMSURLConstants.VERIFY_LOGIN_URL, jsSerializer.Serialize(request));
            // The form of the reply depends on T. The last branch takes the Dictionary form.
            if (result is DataSet)
            {
                this.sessionId = EMSUtil.formEmsToken((DataSet)result);
            }
            else if (result is XmlDocument)
            {
                this.sessionId = EMSUtil.formEmsToken((XmlDocument)result);
            }
            else if (result is String)
            {
                // The String reply is parsed again to reach sessionId. A reply without that key
                // throws KeyNotFoundException.
                this.sessionId = jsSerializer.Deserialize<Dictionary<string, object>>((String)result)["sessionId"].ToString();
            }
            else
            {
                this.sessionId = ((Dictionary<string, object>)result)["sessionId"].ToString();
            }
        }
        /// <summary>
        /// Posts a JSON body to a service of the EMS server and checks the reply for errors.
        /// </summary>
        /// <param name="service">Service address, one of EMSURLConstants</param>
        /// <param name="jsonBody">JSON body to post</param>
        /// <returns>Reply in the form of T</returns>
        private T postRequest(String service, String jsonBody)
        {
            String address = this.url + service;
            // sessionId is null only before the login. After it, every call carries it,
            // closeSession included.
            if (this.sessionId != null)
            {
                address += "?sessionId=" + this.sessionId;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(jsonBody);
            // The length is the count of UTF-8 bytes, not characters. For example, "é" is one
            // character but two bytes.
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            {
                // This passes the enum name, such as "OK" or "NotFound". Success names pass, and
                // other names throw EMSException with code "999".
                EMSUtil.CheckForError(response.StatusCode.ToString());
                T result = new JsonFormatClass<T>().formatResponse(response);
                // A server can answer 200 with an error in the body. This second check catches it,
                // and the test for an empty productName relies on it.
                EMSUtil.CheckForError(result);
                return result;
            }
        }
        #endregion
    }
}
