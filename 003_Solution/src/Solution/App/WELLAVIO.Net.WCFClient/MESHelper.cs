/*
 * Loads the MES interface settings XML once and publishes its contents through static,
 * process-wide tables: the service URL plus every configured method, findable by name, by function
 * code, or in file order. InitializeMesInterface must run before anything reads these tables.
 * Every `Method` element is parsed by MesMethod.ReadFromXmlNode. A parse failure, a duplicate name
 * or a duplicate code stops loading with false, leaving only the methods read so far.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using WELLAVIO.Log;

namespace WELLAVIO.Net.WCFClient 
{
    public class MESHelper
    {

        /// <summary>
        /// Lookup by the method's `name` attribute; it holds the same MesMethod instances as the
        /// other two collections.
        /// </summary>
        public static Dictionary<string, MesMethod> dictNameToMesMethod = new Dictionary<string, MesMethod>();
        /// <summary>
        /// Lookup by the `funcCode` attribute; codes must be unique across the file.
        /// </summary>
        public static Dictionary<int, MesMethod> dictFuncCodeToMesMethod = new Dictionary<int, MesMethod>();
        /// <summary>
        /// Methods in the order of their `Method` elements in the file.
        /// </summary>
        public static List<MesMethod> listMesMethod = new List<MesMethod>();

        /// <summary>
        /// Filled from the `MesURL` element.
        /// </summary>
        public static string strMesUrl = "";
        /// <summary>
        /// Relative path, so it resolves against the process working directory.
        /// </summary>
        public static string strMesSettingPath = "./ConfigData/MesInterfaceSetting.xml";



        #region config

        /// <summary>
        /// Returns true only if every method parsed and all names and codes are distinct. XML load,
        /// missing elements and other exceptions are logged and give false.
        /// </summary>
        public static bool InitializeMesInterface()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strMesSettingPath);
                XmlNode rootNode = doc.SelectSingleNode("Configuration").SelectSingleNode("ClientApp");

                strMesUrl = rootNode.SelectSingleNode("MesURL").InnerText;

                XmlNodeList methodNodeList = rootNode.SelectSingleNode("MesInterface").SelectNodes("Method");
                // The three tables are cleared only after the URL was read, so a missing root or
                // URL element leaves any earlier contents in place.
                dictFuncCodeToMesMethod.Clear();
                dictNameToMesMethod.Clear();
                listMesMethod.Clear();
                for (int i = 0; i < methodNodeList.Count; i++)
                {
                    MesMethod mesMethod = new MesMethod();
                    if (mesMethod.ReadFromXmlNode(methodNodeList[i]))
                    {
                        // Both keys are checked before any insert, so a rejected method is never
                        // half-registered. A repeated code or name ends the whole load.
                        if (!dictFuncCodeToMesMethod.ContainsKey(mesMethod.iFuncCode))
                        {
                            if (!dictNameToMesMethod.ContainsKey(mesMethod.strMethodName))
                            {
                                dictFuncCodeToMesMethod.Add(mesMethod.iFuncCode, mesMethod);
                                dictNameToMesMethod.Add(mesMethod.strMethodName, mesMethod);
                                listMesMethod.Add(mesMethod);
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
    }
}
