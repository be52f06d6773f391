using System;
using WELLAVIO.Net.WCFClient;

namespace Example
{
    /// <summary>
    /// Checks an SN with the MES, uploads a result for it and checks it again.
    /// Run from the output folder: mono Example.exe SN
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (!MESHelper.InitializeMesInterface())
            {
                Console.WriteLine("MES interface setting not loaded");
                return;
            }
            string sn = args[0];
            string[][] calls = { new[] { "CheckSN", sn + ";EQP01" }, new[] { "UploadResult", sn + ";EQP01;PASS" }, new[] { "CheckSN", sn + ";EQP01" } };
            foreach (string[] call in calls)
            {
                MesMethod method = MESHelper.dictNameToMesMethod[call[0]].Clone();
                method.SetInputParameters(call[1]);
                method.CallMetod(MESHelper.strMesUrl);
                Console.WriteLine("{0}: {1}", call[0], method.strRetValues);
            }
        }
    }
}
