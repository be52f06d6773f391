// Stand-in for the factory's MES web service, not the real MES: it answers the SOAP 1.2 calls
// that WELLAVIO.Net.WCFClient.MesMethod sends for the methods of ConfigData/MesInterfaceSetting.xml
// (CheckSN, UploadResult), keeping the results it was told of in memory.
// Run: mono MesServer.exe [port]   (default 8099, on localhost)
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace MesServer
{
    public class MesService
    {
        HttpListener listener = new HttpListener();
        Dictionary<string, string> dictSNToResult = new Dictionary<string, string>();

        public MesService(int port)
        {
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNode method = request.SelectSingleNode("//*[local-name()='Body']/*");
                string[] row = Work(method);
                if (row == null)
                {
                    response.StatusCode = 500;
                }
                else
                {
                    string dataSet = "<?xml version=\"1.0\" encoding=\"utf-8\"?><DataSet xmlns=\"http://tempuri.org/\">"
                        + "<diffgr:diffgram xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\" xmlns:diffgr=\"urn:schemas-microsoft-com:xml-diffgram-v1\">"
                        + "<NewDataSet xmlns=\"\"><Table diffgr:id=\"Table1\" msdata:rowOrder=\"0\">"
                        + string.Format("<RetID>{0}</RetID><RetMsg>{1}</RetMsg>", row[0], SecurityElement.Escape(row[1]))
                        + "</Table></NewDataSet></diffgr:diffgram></DataSet>";
                    string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                        + "<soap12:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">"
                        + string.Format("<soap12:Body><{0}Response xmlns=\"http://tempuri.org/\"><{0}Result>{1}</{0}Result></{0}Response></soap12:Body>",
                            method.LocalName, SecurityElement.Escape(dataSet))
                        + "</soap12:Envelope>";
                    byte[] buffer = Encoding.UTF8.GetBytes(envelope);
                    response.ContentType = "application/soap+xml; charset=utf-8";
                    response.OutputStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            response.Close();
        }

        /// <summary>
        /// the MES's work: RetID and RetMsg for a known method, null for any other
        /// </summary>
        string[] Work(XmlNode method)
        {
            string sn = Param(method, "sn");
            lock (dictSNToResult)
            {
                if (method.LocalName == "CheckSN")
                {
                    if (sn.Length == 0)
                        return new[] { "1", "SN is empty" };
                    if (dictSNToResult.ContainsKey(sn))
                        return new[] { "1", string.Format("SN {0} already uploaded, result {1}", sn, dictSNToResult[sn]) };
                    return new[] { "0", "OK" };
                }
                if (method.LocalName == "UploadResult")
                {
                    if (sn.Length == 0)
                        return new[] { "1", "SN is empty" };
                    dictSNToResult[sn] = Param(method, "result");
                    return new[] { "0", "OK" };
                }
            }
            return null;
        }

        static string Param(XmlNode method, string name)
        {
            XmlNode node = method.SelectSingleNode(string.Format("*[local-name()='{0}']", name));
            return node == null ? "" : node.InnerText;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 8099;
            new MesService(port).Start();
            Console.WriteLine("MES stand-in listening on http://localhost:{0}/ (Ctrl+C stops it)", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
