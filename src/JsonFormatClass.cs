using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
using System.Data;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace EMSWrapperProject
{
    /// <summary>
    /// Converts JSON responses into T and T into JSON; T is chosen by the same name rules as
    /// EMSUtil.checkForEMSWrapperType.
    /// </summary>
    class JsonFormatClass<T>
    {
        /// <summary>
        /// Format Response passed by JSON
        /// </summary>
        /// <param name="httpResponse">Response from Web Server</param>
        /// <returns>Formated response type as given by developer</returns>
        public T formatResponse(WebResponse httpResponse)
        {
            Type classtype = typeof(T);
            String classname = classtype.Name.ToUpper();
            // A type outside the four falls through to the XmlDocument branch, where the cast to T
            // throws InvalidCastException unless T accepts an XmlDocument.
            if (classname.IndexOf("DICTIONARY") > -1)
            {
                return (T)this.getDictionaryObjectFromJson(httpResponse);
            }
            else if (classname.Equals("STRING"))
            {
                return (T)this.getJsonFromResponse(httpResponse);
            }
            else if (classname.Equals("DATASET"))
            {
                return (T)this.getDataSetFromJson(httpResponse);
            }
            else if (classname.Equals("XMLDOCUMENT"))
            {
                return (T)this.getXMLFromJson(httpResponse);
            }
            else
            {
                return (T)this.getXMLFromJson(httpResponse);
            }
        }
        /// <summary>
        /// Serialize the passed object into JSON format
        /// </summary>
        /// <param name="obj">Data to serialize</param>
        /// <returns>serialize the passed data object into JSON format</returns>
        public String getJsonString(T obj)
        {
            Type classtype = typeof(T);
            String classname = classtype.Name.ToUpper();
            if (classname.IndexOf("DICTIONARY") > -1)
            {
                return this.getJsonFromDictionary(obj);
            }
            else if (classname.Equals("STRING"))
            {
                return obj.ToString();
            }
            else if (classname.Equals("DATASET"))
            {
                return this.getJsonFromDataSet(obj);
            }
            else if (classname.Equals("XMLDOCUMENT"))
            {
                return this.getJsonFromXML(obj);
            }
            else
            {
                // Types outside the four serialize to an empty string rather than throwing.
                return "";
            }
        }

        /// <summary>
        /// Call by formatResponse, convert the response to a dictionary object
        /// </summary>
        /// <param name="httpResponse">Response from Web Server</param>
        /// <returns>dictionary object in appropriate type</returns>
        private object getDictionaryObjectFromJson(WebResponse httpResponse)
        {
            String serializedString = (string)this.getJsonFromResponse(httpResponse);
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // Deserializes straight into T, so T must be a dictionary type JavaScriptSerializer
            // can build.
            T dictResult = jsSerializer.Deserialize<T>(serializedString);
            return dictResult;
        }

        /// <summary>
        /// Call by formatResponse, convert the response to a XML Document object
        /// </summary>
        /// <param name="httpResponse">Response from Web Server</param>
        /// <returns>XML Document object</returns>
        private object getXMLFromJson(WebResponse httpResponse)
        {
            String serializedString = (string)this.getJsonFromResponse(httpResponse);
            // DeserializeXmlNode needs a single root property; the unquoted items key, which
            // Json.NET accepts, supplies it. Example: {"stat":"ok","code":1} becomes
            // <items><stat>ok</stat><code>1</code></items>.
            serializedString = "{items:" + serializedString + "}";
            XmlDocument docToReturn = JsonConvert.DeserializeXmlNode(serializedString);
            return docToReturn;
        }
        /// <summary>
        /// Call by formatResponse, convert the response to a DataSet object
        /// </summary>
        /// <param name="httpResponse">Response from Web Server</param>
        /// <returns>DataSet object</returns>
        private object getDataSetFromJson(WebResponse httpResponse)
        {
            XmlDocument tempDoc = (XmlDocument)getXMLFromJson(httpResponse);
            XmlNodeReader nodeReader = new XmlNodeReader(tempDoc);
            DataSet dSetToReturn = new DataSet();
            // ReadXml infers the schema from the element layout; EMSUtil.HandleError(DataSet) then
            // reads stat from the first row of the first inferred table.
            dSetToReturn.ReadXml(nodeReader);
            return dSetToReturn;
        }

        /// <summary>
        /// Call by formatResponse, convert the response to a String
        /// </summary>
        /// <param name="httpResponse">Response from Web Server</param>
        /// <returns>String object</returns>
        private object getJsonFromResponse(WebResponse httpResponse)
        {
            // Closing the reader also closes the response stream, so each WebResponse can be
            // formatted only once.
            StreamReader sReader = new StreamReader(httpResponse.GetResponseStream());
            String serializedString = sReader.ReadToEnd();
            sReader.Close();            
            return serializedString;
        }

        /// <summary>
        /// Serialize the local data dictionary object into JSON format String
        /// </summary>
        /// <param name="dicObject">Local dictionary object</param>
        /// <returns>String object, serialized</returns>
        private String getJsonFromDictionary(T dicObject)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            String jsondata = jsSerializer.Serialize(dicObject);
            return jsondata;
        }
        /// <summary>
        /// Serialize the local data set object into JSON format String
        /// </summary>
        /// <param name="ds">Local dataset object</param>
        /// <returns>String object, serialized</returns>
        private String getJsonFromDataSet(T ds)
        {
            // T is DataSet here; ChangeType returns a non-IConvertible value unchanged when it
            // already has the target type, so this only casts through T.
            DataSet dSetInsert = (DataSet)Convert.ChangeType(ds, typeof(T));
            XmlDocument xDoc = new XmlDocument();
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            // Data only, no inline schema; the DataSet's name becomes the single outer JSON
            // property.
            dSetInsert.WriteXml(xw, XmlWriteMode.IgnoreSchema);
            string keyValue = sw.ToString();
            xw.Close();
            sw.Close();
            xDoc.LoadXml(keyValue);
            string serializedString = JsonConvert.SerializeXmlNode(xDoc.DocumentElement);
            return serializedString;
        }
        /// <summary>
        /// Serialize the local XML object into JSON format String
        /// </summary>
        /// <param name="xmlDoc">Local XML object</param>
        /// <returns>String object, serialized</returns>
        private String getJsonFromXML(T xmlDoc)
        {
            XmlDocument doc = (XmlDocument)Convert.ChangeType(xmlDoc, typeof(T));
            // Only the document element is serialized, so an XML declaration or other top-level
            // nodes are dropped; a null document throws.
            string serializedString = JsonConvert.SerializeXmlNode(doc.DocumentElement);
            return serializedString;
        }
    }
}
