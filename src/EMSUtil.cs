using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Xml;
using System.Web.Script.Serialization;

namespace EMSWrapperProject
{
    /// <summary>
    /// Response checks and session token extraction for the four supported result types:
    /// Dictionary, String, DataSet and XmlDocument.
    /// </summary>
    class EMSUtil
    {
        #region Error Checking Functions
        /// <summary>
        /// This method is to check whether the Type holds OK respective of the class types
        /// </summary>
        /// <param name="EMSWrapperType">Type to check</param>
        public static void checkForEMSWrapperType(Type EMSWrapperType)
        {
            // Matched on the upper-cased short type name only. Dictionary<string,object> has Name
            // "Dictionary`2", so any type whose name contains DICTIONARY passes, and the namespace
            // is ignored.
            String classname = EMSWrapperType.Name.ToUpper();
            if (classname.IndexOf("DICTIONARY") > -1 || classname.Equals("STRING") || classname.Equals("DATASET") || classname.Equals("XMLDOCUMENT"))
            {
            }
            else
            {
                throw new Exception("Invalid type for Class EMSWrapper. Valid Types are Dictionary<string,object>, DataSet, String, XMLDocument.");
            }
        }
        /// <summary>
        /// this function is to check whether the success or not
        /// </summary>
        /// <param name="result">Generic return type, need to check the passing type and error satisfactions</param>
        public static void CheckForError(Object result)
        {
            // A null result throws NullReferenceException here; a type outside the four returns
            // without any check.
            Type classtype = result.GetType();
            String classname = classtype.Name.ToUpper();
            if (classname.IndexOf("DICTIONARY") > -1)
            {
                // Only Dictionary<string, object> survives this cast; other dictionary-named types
                // throw InvalidCastException.
                EMSUtil.HandleError((Dictionary<string, object>)result);
            }
            else if (classname.Equals("STRING"))
            {
                EMSUtil.HandleError((string)result);
            }
            else if (classname.Equals("DATASET"))
            {
                EMSUtil.HandleError((DataSet)result);
            }
            else if (classname.Equals("XMLDOCUMENT"))
            {
                EMSUtil.HandleError((XmlDocument)result);
            }

        }

        /// <summary>
        /// this function is to check whether the status OK or not and throws EMSException if the status is not OK, strips the status and the error desc and 
        /// sends via EMSException errorString
        /// </summary>
        /// <param name="status">status to check whether it OK or not</param>
        public static void CheckForError(String status)
        {
            if (status == null)
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
            // OK and CREATED match in any case, NoContent only in this exact case.
            if (!(status.ToUpper().Equals("OK") || status.ToUpper().Equals("CREATED") || status.Equals("NoContent")))
            {
                if (!status.ToUpper().Equals("OK"))
                {
                    // Status carries "code,description": "404,Not Found" gives code 404 and desc
                    // "Not Found". Split with count 2 keeps later commas in the desc. A comma at
                    // index 0, or no comma at all, yields code 999 with the whole status as desc.
                    Int32 errIndex = status.IndexOf(',');
                    if (errIndex > 0)
                    {
                        throw new EMSException(status.Split(new Char[] { ',' }, 2)[1], status.Substring(0, errIndex));
                    }
                    else
                    {
                        throw new EMSException(status, "999");
                    }
                }
                else
                {
                    throw new Exception("Internal error, please contact your administrator.");
                }
            }
        }
        /// <summary>
        /// This function is to check whether the stat passes OK or not
        /// </summary>
        /// <param name="response">Dictionary object to check whether the OK stat is in it.</param>
        public static void HandleError(Dictionary<string, object> response)
        {
            // Keys are case-sensitive, the stat value is not. On FAIL both desc and code must be
            // present, or the lookup throws KeyNotFoundException.
            if ((response.ContainsKey("stat") && response["stat"].ToString().ToUpper().Equals("OK")))
            {
                //Nothing
            }
            else if ((response.ContainsKey("stat") && response["stat"].ToString().ToUpper().Equals("FAIL")))
            {
                throw new EMSException(response["desc"].ToString(), response["code"].ToString());
            }
            else
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
        }
        /// <summary>
        /// This function is to check whether the response string has the stat OK or not
        /// </summary>
        /// <param name="response">string object to check whether the OK stat is in it.</param>
        public static void HandleError(string response)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            Dictionary<string, object> responseDict = jsSerializer.Deserialize<Dictionary<string, object>>(response);
            EMSUtil.HandleError(responseDict);
        }
        /// <summary>
        /// This function is to check whether the response DataSet has the stat OK or not
        /// </summary>
        /// <param name="response">DataSet object to check whether the OK stat is in it.</param>
        public static void HandleError(DataSet response)
        {
            // Only the first row of the first table is inspected; an empty DataSet counts as an
            // error.
            if (response.Tables.Count > 0 && response.Tables[0].Rows.Count > 0)
            {
                DataRow workRow = response.Tables[0].Rows[0];
                if ((workRow.Table.Columns.IndexOf("stat") > -1 && workRow["stat"].ToString().ToUpper().Equals("OK")))
                {
                    //Nothing
                }
                else if ((workRow.Table.Columns.IndexOf("stat") > -1 && workRow["stat"].ToString().ToUpper().Equals("FAIL")))
                {
                    throw new EMSException(workRow["desc"].ToString(), workRow["code"].ToString());
                }
                else if (!response.Tables[0].TableName.Contains("listResponse"))
                {
                    throw new Exception("Internal error, please contact your administrator.");
                }
            }
            else
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
        }
        /// <summary>
        /// This function is to check whether the response XMLDocument has the stat OK or not
        /// </summary>
        /// <param name="xmlDoc">XMLDocument object to check whether the OK stat is in it.</param>
        public static void HandleError(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
            // GetElementsByTagName searches the whole document, so the first stat, code and desc
            // in document order are used, however deeply nested.
            XmlNodeList statNode = xmlDoc.GetElementsByTagName("stat");
            XmlNodeList statCode = xmlDoc.GetElementsByTagName("code");
            XmlNodeList statDesc = xmlDoc.GetElementsByTagName("desc");
            if ((statNode != null && statNode.Count > 0 && statNode.Item(0).InnerText.ToUpper().Equals("OK")))
            {
                //Nothing
            }
            else if ((statNode != null && statNode.Count > 0 && statNode.Item(0).InnerText.ToUpper().Equals("FAIL")))
            {
                throw new EMSException(statDesc.Item(0).InnerText, statCode.Item(0).InnerText);
            }
            else
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
        }
        #endregion
        #region Token Forming Functions
        /// <summary>
        /// Call by the initial_login, to form a String token from the string response.
        /// </summary>
        /// <param name="response">String response to retrive the session id</param>
        /// <returns>String token after forming</returns>
        public static String formEmsToken(string response)
        {
            // Case-sensitive test for a lowercase ok. The offset skips the 9 characters of
            // sessionId plus one delimiter such as the closing '>', then takes exactly 32
            // characters; a shorter remainder throws ArgumentOutOfRangeException.
            if (response.Contains("<stat>ok"))
                return response.Substring(response.IndexOf("sessionId") + 10, 32);
            else
                return "";
        }
        /// <summary>
        /// Call by the initial_login, to form a String token from the DataSet.
        /// </summary>
        /// <param name="response">DataSet to retrive the session id</param>
        /// <returns>String token after forming</returns>
        public static String formEmsToken(DataSet response)
        {
            if (response.Tables.Count > 0 && response.Tables[0].Rows.Count > 0)
            {
                DataRow workRow = response.Tables[0].Rows[0];
                if ((workRow.Table.Columns.IndexOf("stat") > -1 && workRow["stat"].ToString().ToUpper().Equals("OK")))
                {
                    return workRow["SessionId"].ToString();
                }
            }
            // Any non-OK or empty response yields an empty token rather than an exception.
            return "";
        }
        /// <summary>
        /// Call by the initial_login, to form a String token from the XMLDocument.
        /// </summary>
        /// <param name="xmlDoc">XMLDocument to retrive the session id</param>
        /// <returns>String token after forming</returns>
        public static String formEmsToken(XmlDocument xmlDoc)
        {
            // Unlike HandleError(XmlDocument), a null document is not checked here and throws. An
            // OK status without a sessionId element also throws.
            XmlNodeList statNode = xmlDoc.GetElementsByTagName("stat");
            if (statNode != null && statNode.Count > 0 && statNode.Item(0).InnerText.ToUpper().Equals("OK"))
            {
                return xmlDoc.GetElementsByTagName("sessionId").Item(0).InnerText;
            }
            return "";
        }
        #endregion
        #region Method Checking for Overloaded Methods
        /// <summary>
        /// This function is to use MethodBase.Invoke from the overloaded methods.
        /// </summary>
        /// <param name="method">Method whose parameters are read</param>
        /// <returns>Always null</returns>
        public static Dictionary<String, String> createParameterList(MethodBase method)
        {
            ParameterInfo[] parameters = method.GetParameters();            
            foreach (ParameterInfo parameter in parameters)
            {
                String parameterName = parameter.Name;
                String parameterType = Convert.ToString(parameter);
                
            }
            return null;
        }
        #endregion
        #region Extra Methods
        /// <summary>
        /// Call by the getIdSchemaForProductCreate, get the comma seperated list as string
        /// </summary>
        public static string joinIntegerArray(Int32[] intArray, string seperator)
        {
            // Example: {1, 2, 3} with "," gives "1,2,3"; a null array throws on the Length check.
            if (intArray.Length == 0)
                return "";
            String[] stringArray = Array.ConvertAll<Int32, String>(intArray, convertIntegerToString);
            return string.Join(seperator, stringArray);
        }
        private static String convertIntegerToString(Int32 integer)
        {
            return integer.ToString();
        }
        #endregion
    }
}
