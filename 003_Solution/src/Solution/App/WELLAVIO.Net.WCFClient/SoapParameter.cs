/*
 * A single SOAP parameter as configured in a `Param` element: name, XSD type name, value and a
 * compact flag. For output parameters it also holds the response nodes collected for it, one per
 * result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using WELLAVIO.Log;

namespace WELLAVIO.Net.WCFClient 
{
    public class SoapParameter
    {
        public SoapParameter()
        {
            VPName = "";
            VPType = "";
            VPValue = "";
        }

        /// <summary>
        /// Copies the configured attributes only; the copy starts with an empty listRetValueNode.
        /// </summary>
        public SoapParameter Clone()
        {
            try
            {
                SoapParameter ret = new SoapParameter();
                ret.VPName = VPName;
                ret.VPType = VPType;
                ret.VPValue = VPValue;
                ret.bCompact = bCompact;
                return ret;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return null;
        }
        
        /// <summary>
        /// read name, type, value and optional compact flag from the node's attributes
        /// </summary>
        /// <param name="rootNode"></param>
        /// <returns></returns>
        public bool ReadFromXmlNode(XmlNode rootNode)
        {
            try
            {
                VPName = rootNode.Attributes["name"].Value;
                VPType = rootNode.Attributes["type"].Value;
                VPValue = rootNode.Attributes["value"].Value;
                bool bCompact = false;
                try
                {
                    // The compact attribute is optional: a missing attribute or a non-boolean text
                    // falls back to false instead of failing the parameter.
                    bCompact = Convert.ToBoolean(rootNode.Attributes["compact"].Value);
                }
                catch
                { }
                this.bCompact = bCompact;
                return true;
            }
            catch (Exception ee)
            {
                ZCLogger.SaveError(ee);
            }
            return false;
        }

        // Sample
        // <Param name="in1" type="integer" value="100" />
        // <Param name="in2" type="string" value="Hello World" />

        #region class param

        public string VPName { get; set; }

        public string VPType { get; set; }

        public string VPValue { get; set; }

        public bool bCompact { get; set; }

        /// <summary>
        /// Response nodes for this parameter, one per row and possibly null. They are filled during
        /// a call and cleared before the next one.
        /// </summary>
        public List<XmlNode> listRetValueNode = new List<XmlNode>();

        #endregion

    }
}
