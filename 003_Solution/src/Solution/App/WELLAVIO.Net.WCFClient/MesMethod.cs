/*
 * Describes one MES web-service operation and runs it as a hand-built SOAP 1.2 POST.
 * ReadFromXmlNode fills the method name, function code, result path and input/output parameter
 * lists from config. SetInputParameters assigns input values by position. CallMetod sends the
 * request and walks the response along the configured path to the row elements. From each row it
 * collects one node per output parameter, then flattens them into strRetValues: columns are joined
 * with ';' and rows inside a column with ','. Failures also end up in strRetValues, as a leading
 * "1" and the MESResult name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Net;
using System.IO;
using WELLAVIO.Log;


namespace WELLAVIO.Net.WCFClient 
{
    public class MesMethod
    {
        #region class param

        /// <summary>
        /// Removed from and then put back at the head of every response before parsing, so the
        /// parsed text holds exactly one declaration and it comes first.
        /// </summary>
        public const string strXMLTitle = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        public string strMethodName = "";
        /// <summary>
        /// Final result text, for example "0,0;OK". GetRetValues only composes it while it is
        /// blank, and ResetRetValues leaves it untouched, so a reused instance keeps its earlier
        /// text.
        /// </summary>
        public string strRetValues = "";
        public int iFuncCode = 0;
        public int iHandShakeCode = 0;
        /// <summary>
        /// Set only by the three-argument constructor, together with iHandShakeCode.
        /// </summary>
        public string strHandShakeGroup = "";
        string strPathToTable = "";
        /// <summary>
        /// Element names from the response result node down to the row element: all but the last
        /// are single descent steps, and the last names the repeated row elements.
        /// </summary>
        List<string> listPathToTable = new List<string>();

        /// <summary>
        /// The dictionary enforces unique parameter names. The list keeps the XML order, which
        /// drives positional value assignment and the order of result columns.
        /// </summary>
        public Dictionary<string, SoapParameter> dictInParameter = new Dictionary<string,SoapParameter>();
        public List<SoapParameter> listInParameter = new List<SoapParameter>();

        public Dictionary<string, SoapParameter> dictOutParameter = new Dictionary<string, SoapParameter>();
        public List<SoapParameter> listOutParameter = new List<SoapParameter>();

        #endregion
        #region config

        /// <summary>
        /// Requires the name, funcCode and pathToTable attributes and the Input and Output child
        /// elements. A missing one throws, and the exception is logged and gives false. On failure
        /// this instance may be partly filled, so callers discard it.
        /// </summary>
        public bool ReadFromXmlNode(XmlNode rootNode)
        {
            try
            {
                strMethodName = rootNode.Attributes["name"].Value;
                iFuncCode = Convert.ToInt32(rootNode.Attributes["funcCode"].Value);
                strPathToTable = rootNode.Attributes["pathToTable"].Value;

                // Segments are trimmed and empty ones dropped: " Body | Rows|Table|" gives [Body,
                // Rows, Table].
                string[] strArray = strPathToTable.Split('|');
                listPathToTable.Clear();
                for (int i = 0; i < strArray.Length; i++)
                {
                    string strPath = strArray[i].Trim();
                    if (strPath.Length > 0)
                    {
                        listPathToTable.Add(strPath);
                    }
                } 

                XmlNodeList inNodeList = rootNode.SelectSingleNode("Input").SelectNodes("Param");
                dictInParameter.Clear();
                listInParameter.Clear();
                for (int i = 0; i < inNodeList.Count; i++)
                {
                    SoapParameter soapParam = new SoapParameter();
                    if (soapParam.ReadFromXmlNode(inNodeList[i]))
                    {
                        // A repeated parameter name rejects the whole method rather than
                        // overwriting the earlier entry.
                        if (!dictInParameter.ContainsKey(soapParam.VPName))
                        {
                            dictInParameter.Add(soapParam.VPName, soapParam);
                            listInParameter.Add(soapParam);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }                                


                // Output parameter names are the child element names looked up in each result row,
                // and their order defines the ';'-separated column order of strRetValues.
                XmlNodeList outNodeList = rootNode.SelectSingleNode("Output").SelectNodes("Param");
                dictOutParameter.Clear();
                listOutParameter.Clear();
                for (int i = 0; i < outNodeList.Count; i++)
                {
                    SoapParameter soapParam = new SoapParameter();
                    if (soapParam.ReadFromXmlNode(outNodeList[i]))
                    {
                        if (!dictOutParameter.ContainsKey(soapParam.VPName))
                        {
                            dictOutParameter.Add(soapParam.VPName, soapParam);
                            listOutParameter.Add(soapParam);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }
        #endregion


        public MesMethod()        
        {
        }

        public MesMethod(string strHandShakeGroup, int iHandShakeCode, string strRetValues)
        {
            this.strHandShakeGroup = strHandShakeGroup;
            this.iHandShakeCode = iHandShakeCode;
            this.strRetValues = strRetValues;
        }

        /// <summary>
        /// Deep-copies the parameters through SoapParameter.Clone, so filling in a copy's values
        /// leaves the configured template untouched. Returns null if copying throws.
        /// </summary>
        public MesMethod Clone()
        {
            try
            {
                MesMethod methodClone = new MesMethod();
                methodClone.strRetValues = strRetValues;
                methodClone.strMethodName = strMethodName;
                methodClone.strPathToTable = strPathToTable;
                methodClone.strHandShakeGroup = strHandShakeGroup;
                methodClone.listPathToTable.Clear();
                for (int i = 0; i < listPathToTable.Count; i++)
                {
                    methodClone.listPathToTable.Add(listPathToTable[i]);
                }
                methodClone.iFuncCode = iFuncCode;
                // The copy's lists are built by enumerating the source dictionaries. Its
                // parameters start with no result nodes.
                foreach (KeyValuePair<string, SoapParameter> kvp in dictInParameter)
                {
                    SoapParameter soapClone = kvp.Value.Clone();
                    methodClone.dictInParameter.Add(soapClone.VPName, soapClone);
                    methodClone.listInParameter.Add(soapClone);
                }
                foreach (KeyValuePair<string, SoapParameter> kvp in dictOutParameter)
                {
                    SoapParameter soapClone = kvp.Value.Clone();
                    methodClone.dictOutParameter.Add(soapClone.VPName, soapClone);
                    methodClone.listOutParameter.Add(soapClone);
                }

                return methodClone;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return null;
        }

        /// <summary>
        /// Splits on ';' and requires exactly one piece per input parameter, assigned in config
        /// order. "A;5" fills two parameters, while "A" or "A;5;x" leaves all values unchanged and
        /// returns false. A value can therefore never contain ';'.
        /// </summary>
        public bool SetInputParameters(string strArgValue)
        {
            try
            {
                string[] strArray = strArgValue.Split(';');
                if (strArray.Length == listInParameter.Count)
                {
                    for (int i = 0; i < listInParameter.Count; i++)
                    {
                        listInParameter[i].VPValue = strArray[i];
                    }
                    
                    return true;
                }
                return false;
            }            
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }


        /// <summary>
        /// Clears the collected response nodes so a call starts with empty result lists. It does
        /// not touch strRetValues.
        /// </summary>
        bool ResetRetValues()
        {
            try
            {
                for (int i = 0; i < listOutParameter.Count; i++)
                {
                    listOutParameter[i].listRetValueNode.Clear();
                }                
                return true;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }

        /// <summary>
        /// Accepts a result only when there are at least two output parameters and the first two
        /// have collected nodes. If the first node of the first parameter reads as integer 0, every
        /// output parameter must also have the same number of rows. Any other integer is accepted
        /// as is. A non-numeric first value throws and, like the other cases, gives false.
        /// </summary>
        bool CheckRetValues()
        {
            try
            {
                if (listOutParameter.Count >= 2)
                {
                    if (listOutParameter[0].listRetValueNode.Count != 0
                        && listOutParameter[1].listRetValueNode.Count != 0)
                    {
                        if (Convert.ToInt32(listOutParameter[0].listRetValueNode[0].InnerText) == 0)
                        {
                            bool bAllCheckOK = true;
                            // The first parameter's row count is the reference. For example,
                            // counts 3, 3, 2 fail here.
                            int iRowCount = listOutParameter[0].listRetValueNode.Count;
                            for (int i = 0; i < listOutParameter.Count; i++)
                            {
                                if (listOutParameter[i].listRetValueNode.Count != iRowCount)
                                {
                                    bAllCheckOK = false;
                                    return false;
                                }
                            }                            
                            for (int i = 0; i < listOutParameter.Count; i++)
                            {
                                for (int j = 0; j < listOutParameter[i].listRetValueNode.Count; j++)
                                {
                                }
                            }
                            return bAllCheckOK;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }                
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }

        /// <summary>
        /// For each output parameter it decodes and trims each node's text and joins the rows with
        /// ','. Missing (null) nodes contribute an empty entry. Parameters then join with ';'. A
        /// parameter marked compact contributes only its first row. Two rows "0","0" plus a compact
        /// "OK" yield "0,0;OK".
        /// </summary>
        bool GetRetValues()
        {
            try
            {
                if (strRetValues.Trim().Length == 0)
                {
                    for (int i = 0; i < listOutParameter.Count; i++)
                    {
                        SoapParameter soapParam = listOutParameter[i];
                        List<XmlNode> listNode = listOutParameter[i].listRetValueNode;
                        string strResult = "";
                        if (soapParam.bCompact)
                        {
                            // Reading index 0 throws when no row was collected; the exception is
                            // logged and the method returns false.
                            if (listNode[0] == null)
                            {
                                strResult += ",";
                            }
                            else
                            {
                                strResult += ProcessSoapResultString(listNode[0].InnerText.Trim()) + ",";
                            }
                        }
                        else
                        {
                            for (int j = 0; j < listNode.Count; j++)
                            {
                                if (listNode[j] != null)
                                {
                                    strResult += ProcessSoapResultString(listNode[j].InnerText.Trim()) + ",";
                                }
                                else
                                {
                                    strResult += ",";
                                }
                            }
                        }
                        // Removes only the single trailing separator added by the last row.
                        if (strResult.EndsWith(","))
                        {
                            strResult = strResult.Substring(0, strResult.Length - 1);
                        }

                        listOutParameter[i].VPValue = strResult;

                        strRetValues += listOutParameter[i].VPValue + ";";
                    }
                    if (strRetValues.EndsWith(";"))
                    {
                        strRetValues = strRetValues.Substring(0, strRetValues.Length - 1);
                    }
                }
                return true;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }

        /// <summary>
        /// Sends the request, locates the row nodes and builds the result. Returns RetNG when the
        /// collected rows fail CheckRetValues, and UnknownError for exceptions or when composing
        /// fails.
        /// </summary>
        MESResult CallMethodInner(string strMesUrl)
        {
            try
            {
                XmlNode wsResultNode = null;
                MESResult ret = CallWebService(strMesUrl, strMethodName, listInParameter, out wsResultNode);
                if (ret != MESResult.RetOK)
                {
                    return ret;
                }

                if (wsResultNode != null)
                {
                    // Right after ResetRetValues the result lists are empty, so this check fails
                    // and the rows are collected below.
                    if (!CheckRetValues())
                    {
                        // Each intermediate step takes the first direct child with that exact
                        // name. If a step finds nothing, the null node makes the ChildNodes access
                        // below throw, ending as UnknownError.
                        for (int i = 0; i < listPathToTable.Count - 1; i++)
                        {
                            string strKeyName = listPathToTable[i];
                            wsResultNode = FindChildNode(wsResultNode, strKeyName, true);
                        }

                        // An empty path makes this index -1, which throws and ends as
                        // UnknownError.
                        string strTable = listPathToTable[listPathToTable.Count - 1];
                        XmlNodeList nodeList = wsResultNode.ChildNodes;
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            XmlNode node = nodeList[i];
                            if (node.Name == strTable)
                            {
                                for (int j = 0; j < listOutParameter.Count; j++)
                                {
                                    string strChildName = listOutParameter[j].VPName;
                                    // Name matching is case-insensitive here. Null is added when a
                                    // row lacks the element, so every output list stays aligned to
                                    // the same row count.
                                    listOutParameter[j].listRetValueNode.Add(FindChildNode(node, strChildName, false));
                                }
                            }
                        } 
                    }
                }                
                
                // Validates the freshly collected rows; if no result node came back, the lists are
                // still empty and this yields RetNG.
                if (CheckRetValues())
                {
                    if (GetRetValues())
                    {
                        return MESResult.RetOK;
                    }
                }
                else
                {
                    ZCLogger.SaveMESCommLog(string.Format("[{0}] Failed", strMethodName));
                    return MESResult.RetNG;
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return MESResult.UnknownError;
        }
        
        /// <summary>
        /// Always returns true; the outcome is carried in strRetValues. On failure that text keeps
        /// one ';'-separated field per output parameter (at least two): with four outputs and a
        /// timeout it becomes "1;TimeOut;;".
        /// </summary>
        public bool CallMetod(string strMesUrl)
        {
            ResetRetValues();
            try
            {
                MESResult ret = CallMethodInner(strMesUrl);
                if (ret != MESResult.RetOK)
                {
                    // With two output parameters, "1;RetNG;" loses its trailing ';' below and
                    // becomes "1;RetNG".
                    strRetValues = "1;" + ret.ToString() + ";";
                    for (int i = 2; i < listOutParameter.Count; i++)
                    {
                        strRetValues += ";";
                    }
                    if (strRetValues.EndsWith(";"))
                    {
                        strRetValues = strRetValues.Substring(0, strRetValues.Length - 1);
                    }
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
                // Same field layout as the failure path above, used when the inner call itself
                // throws.
                strRetValues = "1;UnknownError;";
                for (int i = 2; i < listOutParameter.Count; i++)
                {
                    strRetValues += ";";
                }
                if (strRetValues.EndsWith(";"))
                {
                    strRetValues = strRetValues.Substring(0, strRetValues.Length - 1);
                }
            }            
            return true;
        }

        /// <summary>
        /// The body markup is spliced in as raw text. If the combined string is not well-formed
        /// XML, LoadXml throws and null is returned.
        /// </summary>
        static XmlDocument CreateSoapEnvelope(string methodAndVarInfor)
        {
            try
            {
                XmlDocument soapEnvelopeDocument = new XmlDocument();
                string strSoapEnvelope = "<soap12:Envelope ";
                strSoapEnvelope += " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
                strSoapEnvelope += " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ";
                strSoapEnvelope += " xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">";
                strSoapEnvelope += " <soap12:Body> ";
                strSoapEnvelope += methodAndVarInfor;
                strSoapEnvelope += " </soap12:Body> ";
                strSoapEnvelope += " </soap12:Envelope> ";

                // Keeps the spacing of the assembled text when the document is later saved to the
                // request stream.
                soapEnvelopeDocument.PreserveWhitespace = true;
                soapEnvelopeDocument.LoadXml(strSoapEnvelope);
                return soapEnvelopeDocument;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return null;
        }

        /// <summary>
        /// Only configures the request; nothing is sent until the request stream is opened. Returns
        /// null if the URL is rejected, which later surfaces as UnknownError when the envelope is
        /// written.
        /// </summary>
        static HttpWebRequest CreateWebRequest(string url, string action)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);                
                webRequest.Headers.Add("SOAPAction", action);
                webRequest.ContentType = "text/xml;charset=\"utf-8\"";
                webRequest.Accept = "text/xml";
                webRequest.Method = "POST";
                return webRequest;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return null;
        }

        /// <summary>
        /// Opening the request stream is where the connection is made, so connection failures show
        /// up here.
        /// </summary>
        static MESResult InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            try
            {
                using (Stream stream = webRequest.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                    return MESResult.RetOK;
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
                // A refused connection is recognised only by this exact localized message text.
                // Any other exception, including the same failure reported in another language,
                // maps to UnknownError.
                if (ee.Message.Contains("无法连接到远程服务器"))
                {
                    return MESResult.NoConnect;
                }
            }            
            return MESResult.UnknownError;
        }

        /// <summary>
        /// Decodes a fixed set of XML character references in one pass each. This turns escaped
        /// markup inside a string result into real elements that can then be parsed. The entity for
        /// '&amp;' is decoded after the others, so "&amp;amp;lt;" becomes "&amp;lt;", not "&lt;".
        /// Tab references become a space and non-breaking space references are removed.
        /// </summary>
        static string ProcessSoapResultString(string strInput)
        {
            try
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("&lt;");
                strInput = regex.Replace(strInput, "<");

                System.Text.RegularExpressions.Regex regex0 = new System.Text.RegularExpressions.Regex("&#60;");
                strInput = regex0.Replace(strInput, "<");

                System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex("&#x3C;");
                strInput = regex1.Replace(strInput, "<");

                System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex("&gt;");
                strInput = regex2.Replace(strInput, ">");

                System.Text.RegularExpressions.Regex regex3 = new System.Text.RegularExpressions.Regex("&#62;");
                strInput = regex3.Replace(strInput, ">");

                System.Text.RegularExpressions.Regex regex4 = new System.Text.RegularExpressions.Regex("&#x3E;");
                strInput = regex4.Replace(strInput, ">");

                System.Text.RegularExpressions.Regex regex5 = new System.Text.RegularExpressions.Regex("&apos;");
                strInput = regex5.Replace(strInput, "'");

                System.Text.RegularExpressions.Regex regex6 = new System.Text.RegularExpressions.Regex("&quot;");
                strInput = regex6.Replace(strInput, "\"");

                System.Text.RegularExpressions.Regex regex7 = new System.Text.RegularExpressions.Regex("&#34;");
                strInput = regex7.Replace(strInput, "\"");

                System.Text.RegularExpressions.Regex regex8 = new System.Text.RegularExpressions.Regex("&#x22;");
                strInput = regex8.Replace(strInput, "\"");

                System.Text.RegularExpressions.Regex regex9 = new System.Text.RegularExpressions.Regex("&#xD;");
                strInput = regex9.Replace(strInput, "\r");
                
                System.Text.RegularExpressions.Regex regexA = new System.Text.RegularExpressions.Regex("&amp;");
                strInput = regexA.Replace(strInput, "&");

                System.Text.RegularExpressions.Regex regexA0 = new System.Text.RegularExpressions.Regex("&#38;");
                strInput = regexA0.Replace(strInput, "&");

                System.Text.RegularExpressions.Regex regexA1 = new System.Text.RegularExpressions.Regex("&#x26;");
                strInput = regexA1.Replace(strInput, "&");

                System.Text.RegularExpressions.Regex regexB = new System.Text.RegularExpressions.Regex("&#x9;");
                strInput = regexB.Replace(strInput, " ");

                System.Text.RegularExpressions.Regex regexC = new System.Text.RegularExpressions.Regex("&nbsp;");
                strInput = regexC.Replace(strInput, "");
                System.Text.RegularExpressions.Regex regexC0 = new System.Text.RegularExpressions.Regex("&#160;");
                strInput = regexC0.Replace(strInput, "");
                System.Text.RegularExpressions.Regex regexC1 = new System.Text.RegularExpressions.Regex("&#xA0;");
                strInput = regexC1.Replace(strInput, "");

                return strInput;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }        
            return "";
        }

        /// <summary>
        /// Looks only at direct children and returns the first whose trimmed name matches. The
        /// case-insensitive mode compares upper-cased names. A null root or no match gives null.
        /// </summary>
        static XmlNode FindChildNode(XmlNode rootNode, string childName, bool bCaseSensitive)
        {
            XmlNode retNode = null;
            try
            {
                if (rootNode != null)
                {
                    XmlNodeList nodeList = rootNode.ChildNodes;
                    if (bCaseSensitive)
                    {
                        foreach (XmlNode node in nodeList)
                        {
                            if (node.Name.Trim() == childName.Trim())
                            {
                                retNode = node;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlNode node in nodeList)
                        {
                            if (node.Name.ToUpper().Trim() == childName.ToUpper().Trim())
                            {
                                retNode = node;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return retNode;
        }

        /// <summary>
        /// Searches the whole document by tag name and returns a node only when exactly one
        /// matches; zero or several give null.
        /// </summary>
        static XmlNode FindOnlyOneNode(XmlDocument xmlDoc, string strNodeName)
        {
            try
            {
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName(strNodeName);
                if (nodeList.Count == 1)
                {
                    return nodeList[0];
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return null;
        }

        /// <summary>
        /// Public entry point for the network call; it forwards to CallWebService0.
        /// </summary>
        public static MESResult CallWebService(string strMesUrl, string strMethodName, List<SoapParameter> listSoapParams, out XmlNode wsResultNode)
        {
            return CallWebService0(strMesUrl, strMethodName, listSoapParams, out wsResultNode);
        }

        /// <summary>
        /// On RetOK, wsResultNode is the single element named "&lt;method&gt;Result" in the
        /// response; in every other case it is null.
        /// </summary>
        public static MESResult CallWebService0(string strMesUrl, string strMethodName, List<SoapParameter> listSoapParams, out XmlNode wsResultNode)
        {
            wsResultNode = null;
            try
            {
                string action = string.Format("http://tempuri.org/{0}", strMethodName);

                // Each parameter becomes a child element carrying an xsi:type attribute. Only its
                // value is escaped with SecurityElement.Escape; the name and type strings go in as
                // they are.
                string inParamStr = string.Format("<{0}  xmlns=\"http://tempuri.org/\">", strMethodName);
                for (int i = 0; i < listSoapParams.Count; i++)
                {
                    SoapParameter sp = listSoapParams[i];
                    inParamStr += string.Format(" <{0} xsi:type=\"xsd:{1}\">{2}</{3}> ", sp.VPName, sp.VPType, System.Security.SecurityElement.Escape(sp.VPValue), sp.VPName);
                }
                inParamStr += string.Format(" </{0}> ", strMethodName);

                ZCLogger.SaveMESCommLog(string.Format("[XML to MES]soapResult=[{0}]", inParamStr));

                XmlDocument soapEnvelopeXml = CreateSoapEnvelope(inParamStr);
                if (soapEnvelopeXml == null)
                {
                    return MESResult.UnknownError;
                }

                HttpWebRequest webRequest = CreateWebRequest(strMesUrl, action);

                MESResult ret = InsertSoapEnvelopeIntoWebRequest(soapEnvelopeXml, webRequest);
                if (ret != MESResult.RetOK)
                {
                    return ret;
                }

                // The timeout is applied by hand through the wait handle: HttpWebRequest.Timeout
                // does not govern asynchronous requests. Its value (100 s by default) is only
                // reused as the wait limit.
                IAsyncResult asyncResult = webRequest.BeginGetResponse(null, null);
                if (!asyncResult.AsyncWaitHandle.WaitOne(webRequest.Timeout))
                {
                    webRequest.Abort();
                    return MESResult.TimeOut;
                }

                string strXML = "";
                using (WebResponse webResponse = webRequest.EndGetResponse(asyncResult))
                {
                    using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                    {
                        strXML = rd.ReadToEnd();
                        ZCLogger.SaveMESCommLog(string.Format("[XML from MES]soapResult=[{0}]", strXML));

                        // Decoding runs on the whole response, so a result delivered as escaped
                        // XML text becomes nested elements before parsing.
                        strXML = ProcessSoapResultString(strXML);
                        // Case-sensitive substring replacement anywhere in the text. It normalises
                        // these names for the exact-name lookups that follow.
                        strXML = strXML.Replace("retID", "RetID").Replace("retmsg", "RetMsg");

                        strXML = strXML.Replace(strXMLTitle, "");
                        strXML = strXMLTitle + strXML;

                        strXML = strXML.Trim();

                        XmlDocument soapResult = new XmlDocument();
                        // With no resolver, LoadXml does not fetch external DTDs or entities
                        // referenced by the response.
                        soapResult.XmlResolver = null;
                        soapResult.LoadXml(strXML);

                        // Requires exactly one match; zero or several matches are logged and end
                        // as UnknownError.
                        XmlNodeList nodeList = soapResult.GetElementsByTagName(strMethodName + "Result");
                        if (nodeList.Count == 1)
                        {
                            wsResultNode = nodeList[0];
                            return MESResult.RetOK;
                        }
                        else
                        {
                            ZCLogger.SaveMESCommLog(string.Format("[Failed To Find Result Root] ResultCount=[{0}],Name={1}", nodeList.Count, strMethodName + "Result"));
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
                // A timeout raised as an exception, rather than through the wait above, is also
                // reported as TimeOut.
                if (ee is WebException webException && webException.Status == WebExceptionStatus.Timeout)
                {
                    return MESResult.TimeOut;
                }
            }
            return MESResult.UnknownError;
        }



        /// <summary>
        /// Same request building and response handling as CallWebService0, but no HTTP request is
        /// made. The response is the first line of "&lt;method&gt;.txt" in the working directory,
        /// so that text must fit on one line. The envelope is built only for logging and as a
        /// well-formedness check.
        /// </summary>
        public static MESResult CallWebService1(string strMesUrl, string strMethodName, List<SoapParameter> listSoapParams, out XmlNode wsResultNode)
        {
            wsResultNode = null;
            try
            {
                string action = string.Format("http://tempuri.org/{0}", strMethodName);

                string inParamStr = string.Format("<{0}  xmlns=\"http://tempuri.org/\">", strMethodName);
                for (int i = 0; i < listSoapParams.Count; i++)
                {
                    SoapParameter sp = listSoapParams[i];
                    inParamStr += string.Format(" <{0} xsi:type=\"xsd:{1}\">{2}</{3}> ", sp.VPName, sp.VPType, System.Security.SecurityElement.Escape(sp.VPValue), sp.VPName);
                }
                inParamStr += string.Format(" </{0}> ", strMethodName);

                ZCLogger.SaveMESCommLog(string.Format("[XML to MES]soapResult=[{0}]", inParamStr));

                XmlDocument soapEnvelopeXml = CreateSoapEnvelope(inParamStr);
                if (soapEnvelopeXml == null)
                {
                    return MESResult.UnknownError;
                }

                string[] strArray = File.ReadAllLines(strMethodName + ".txt");
                string strXML = strArray[0];                
                {                    
                    ZCLogger.SaveMESCommLog(string.Format("[XML from MES]soapResult=[{0}]", strXML));                    
                    strXML = ProcessSoapResultString(strXML);                    
                    strXML = strXML.Replace("retID", "RetID").Replace("retmsg", "RetMsg");                    
                    strXML = strXML.Replace(strXMLTitle, "");
                    strXML = strXMLTitle + strXML;                    
                    strXML = strXML.Trim();
                    XmlDocument soapResult = new XmlDocument();
                    
                    soapResult.LoadXml(strXML);
                    
                    XmlNodeList nodeList = soapResult.GetElementsByTagName(strMethodName + "Result");
                    if (nodeList.Count == 1)
                    {
                        wsResultNode = nodeList[0];
                        return MESResult.RetOK;
                    }
                    else
                    {
                        ZCLogger.SaveMESCommLog(string.Format("[Failed To Find Result Root] ResultCount=[{0}],Name={1}", nodeList.Count, strMethodName + "Result"));
                    }                    
                }
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return MESResult.UnknownError;
        }


        /// <summary>
        /// Produces C# source text for a web-method stub with the same inputs. It returns a DataSet
        /// diffgram whose schema lists every output parameter and whose single "Table" row sets
        /// each output to its name plus "Rsp" plus the first input's value. For input "in1" and
        /// output "RetID", the row element is "&lt;RetID&gt;RetIDRsp{0}&lt;/RetID&gt;" formatted
        /// with in1. At least one input parameter is required, since the last and first inputs are
        /// indexed directly.
        /// </summary>
        public string MakeDebugCode()
        {
            string strCode = "[WebMethod]\r\n";
            strCode += string.Format("public string {0}(", strMethodName);
            for (int i = 0; i < listInParameter.Count - 1; i++)
            {
                SoapParameter sp = listInParameter[i];
                // The config type "integer" is written as C# int; other type names are copied
                // unchanged.
                strCode += string.Format("{0} {1},", sp.VPType == "integer" ? "int" : sp.VPType, sp.VPName);
            }
            SoapParameter lastInParam = listInParameter[listInParameter.Count -1];
            strCode += string.Format("{0} {1}", lastInParam.VPType == "integer" ? "int" : lastInParam.VPType, lastInParam.VPName);
            strCode += ")\r\n";


            strCode += "{\r\n";
            strCode += "string rspStr = \"\";\r\n";

            strCode += "rspStr += \"<?xml version=\\\"1.0\\\" encoding=\\\"utf-8\\\"?>\";\r\n";
            strCode += "rspStr += \"<DataSet xmlns=\\\"http://tempuri.org/\\\">\";\r\n";
            strCode += "rspStr += \"<xs:schema id=\\\"NewDataSet\\\" xmlns=\\\"\\\" xmlns:xs=\\\"http://www.w3.org/2001/XMLSchema\\\" xmlns:msdata=\\\"urn:schemas-microsoft-com:xml-msdata\\\">\";\r\n";
            strCode += "rspStr += \"<xs:element name=\\\"NewDataSet\\\" msdata:IsDataSet=\\\"true\\\" msdata:UseCurrentLocale=\\\"true\\\">\";\r\n";
            strCode += "rspStr += \"<xs:complexType>\";\r\n";
            strCode += "rspStr += \"<xs:choice minOccurs=\\\"0\\\" maxOccurs=\\\"unbounded\\\">\";\r\n";
            strCode += "rspStr += \"<xs:element name=\\\"Table\\\">\";\r\n";
            strCode += "rspStr += \"<xs:complexType>\";\r\n";
            strCode += "rspStr += \"<xs:sequence>\";\r\n";

            for (int i = 0; i < listOutParameter.Count; i++)
            {
                SoapParameter sp = listOutParameter[i];
                string strType = sp.VPType == "integer" ? "int" : sp.VPType;
                strCode += string.Format("rspStr += \"<xs:element name=\\\"{0}\\\" type=\\\"xs:{1}\\\" minOccurs=\\\"0\\\" />\";\r\n", sp.VPName, strType);
            }

            strCode += "rspStr += \"</xs:sequence>\";\r\n";
            strCode += "rspStr += \"</xs:complexType>\";\r\n";
            strCode += "rspStr += \"</xs:element>\";\r\n";
            strCode += "rspStr += \"</xs:choice>\";\r\n";
            strCode += "rspStr += \"</xs:complexType>\";\r\n";
            strCode += "rspStr += \"</xs:element>\";\r\n";
            strCode += "rspStr += \"</xs:schema>\";\r\n";

            strCode += "rspStr += \"<diffgr:diffgram xmlns:msdata=\\\"urn:schemas-microsoft-com:xml-msdata\\\" xmlns:diffgr=\\\"urn:schemas-microsoft-com:xml-diffgram-v1\\\">\";\r\n";
            strCode += "rspStr += \"<NewDataSet xmlns=\\\"\\\">\";\r\n";
            strCode += "rspStr += \"<Table diffgr:id=\\\"Table1\\\" msdata:rowOrder=\\\"0\\\">\";\r\n";

            SoapParameter firstInParam = listInParameter[0];
            for (int i = 0; i < listOutParameter.Count; i++)
            {
                SoapParameter sp = listOutParameter[i];
                strCode += string.Format("rspStr += string.Format(\"<{0}>{1}Rsp{{0}}</{2}>\",{3});\r\n",
                    sp.VPName,sp.VPName, sp.VPName, firstInParam.VPName);
            }

            strCode += "rspStr += \"</Table>\";\r\n";
            strCode += "rspStr += \"</NewDataSet>\";\r\n";
            strCode += "rspStr += \"</diffgr:diffgram>\";\r\n";
            strCode += "rspStr += \"</DataSet>\";\r\n";

            strCode += "return rspStr;\r\n";

            strCode += "}\r\n";

            return strCode;
        }
    }

    /// <summary>
    /// Outcome of a call. CallMetod writes the name of any value other than RetOK into
    /// strRetValues.
    /// </summary>
    public enum MESResult
    {
        RetOK,
        RetNG,
        NoConnect,
        TimeOut,
        UnknownError
    }
}
