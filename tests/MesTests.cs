/*
 * Tests MESHelper and MesMethod. Each test first loads the MES settings file named by the static
 * MESHelper.strMesSettingPath, which fills the shared method lists and dictionaries. It then
 * clones a method by name, sets its inputs as one semicolon-separated string, and calls a URL. The
 * answer is read from strRetValues as "RetID;RetMsg". The full round trip runs against the
 * in-process MesService on port 8099.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using MesServer;
using WELLAVIO.Net.WCFClient;
using Xunit;

public class MesTests
{
    /// <summary>
    /// Works on a clone of the method that InitializeMesInterface loaded into
    /// MESHelper.dictNameToMesMethod, so that call must have run before this helper is used.
    /// </summary>
    static MesMethod Call(string methodName, string args)
    {
        MesMethod method = MESHelper.dictNameToMesMethod[methodName].Clone();
        Assert.True(method.SetInputParameters(args));
        method.CallMetod(MESHelper.strMesUrl);
        return method;
    }

    [Fact]
    public void InitLoadsShippedMethods()
    {
        Assert.True(MESHelper.InitializeMesInterface());
        // These are the values the shipped settings file is expected to hold. The URL's port 8099
        // is the one CheckUploadAndCheckAgainThroughMes opens its MesService on.
        Assert.Equal("http://localhost:8099/MesService.asmx", MESHelper.strMesUrl);
        Assert.Equal(2, MESHelper.listMesMethod.Count);
        Assert.Equal("CheckSN", MESHelper.dictFuncCodeToMesMethod[1].strMethodName);
        Assert.Equal(3, MESHelper.dictNameToMesMethod["UploadResult"].listInParameter.Count);
        // Lookup by funcCode and lookup by name are expected to reach the very same object, not
        // two copies.
        Assert.Same(MESHelper.dictFuncCodeToMesMethod[2], MESHelper.dictNameToMesMethod["UploadResult"]);
    }

    [Theory]
    [InlineData("funcCode=\"2\"", "funcCode=\"1\"")]
    [InlineData("name=\"UploadResult\"", "name=\"CheckSN\"")]
    public void InitRejectsSharedFuncCodeOrName(string shipped, string shared)
    {
        string file = Path.GetTempFileName();
        // Rewrites a copy of the shipped file so that two methods share a funcCode (2 becomes 1)
        // or a name (UploadResult becomes CheckSN).
        File.WriteAllText(file, File.ReadAllText(MESHelper.strMesSettingPath).Replace(shipped, shared));
        string settingPath = MESHelper.strMesSettingPath;
        MESHelper.strMesSettingPath = file;
        try
        {
            Assert.False(MESHelper.InitializeMesInterface());
        }
        finally
        {
            // strMesSettingPath is static, so it is put back even when the assert fails; otherwise
            // later tests would load the broken copy.
            MESHelper.strMesSettingPath = settingPath;
        }
    }

    [Fact]
    public void CheckUploadAndCheckAgainThroughMes()
    {
        MesService mes = new MesService(8099);
        mes.Start();
        try
        {
            Assert.True(MESHelper.InitializeMesInterface());
            // A new SN for each run, so the first CheckSN finds no uploaded result for it.
            string sn = "SN" + Guid.NewGuid().ToString("N");

            Assert.Equal("0;OK", Call("CheckSN", sn + ";EQP01").strRetValues);
            Assert.Equal("0;OK", Call("UploadResult", sn + ";EQP01;PASS").strRetValues);
            // After UploadResult has stored a result for the SN, the service answers CheckSN with
            // RetID 1.
            Assert.StartsWith("1;", Call("CheckSN", sn + ";EQP01").strRetValues);
            Assert.Equal("1;SN is empty", Call("CheckSN", ";EQP01").strRetValues);
        }
        finally
        {
            mes.Stop();
        }
    }

    [Fact]
    public void WrongCountOfInputValuesIsRefused()
    {
        Assert.True(MESHelper.InitializeMesInterface());
        // CheckSN takes two values (sn and eqpID), so a single value is refused.
        Assert.False(MESHelper.dictNameToMesMethod["CheckSN"].Clone().SetInputParameters("SN1"));
    }

    [Fact]
    public void MesThatDoesNotAnswerGivesUnknownError()
    {
        Assert.True(MESHelper.InitializeMesInterface());
        MesMethod method = MESHelper.dictNameToMesMethod["CheckSN"].Clone();
        method.SetInputParameters("SN1;EQP01");
        // Nothing listens on port 1, so the call fails at once; it is expected to end as RetID 1
        // with the message UnknownError.
        method.CallMetod("http://localhost:1/MesService.asmx");
        Assert.Equal("1;UnknownError", method.strRetValues);
    }

    [Fact]
    public void CallWebService1ReadsSavedAnswer()
    {
        Assert.True(MESHelper.InitializeMesInterface());
        // With an empty URL, CallWebService1 is expected to read the answer from a file named
        // after the method. The escaped DataSet text inside CheckSNResult should come back as a
        // DataSet element.
        File.WriteAllLines("CheckSN.txt", new[] { "<soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>"
            + "<CheckSNResponse xmlns=\"http://tempuri.org/\"><CheckSNResult>&lt;DataSet&gt;&lt;/DataSet&gt;</CheckSNResult></CheckSNResponse>"
            + "</soap12:Body></soap12:Envelope>" });
        XmlNode resultNode;
        MESResult ret = MesMethod.CallWebService1("", "CheckSN", MESHelper.dictNameToMesMethod["CheckSN"].listInParameter, out resultNode);
        // The file is deleted before the asserts, so a failing assert does not leave it behind.
        File.Delete("CheckSN.txt");

        Assert.Equal(MESResult.RetOK, ret);
        Assert.Equal("DataSet", resultNode.FirstChild.Name);
    }

    [Fact]
    public void MakeDebugCodeWritesWebMethod()
    {
        Assert.True(MESHelper.InitializeMesInterface());
        // The expected stub starts with CRLF line ends and the parameter names sn and eqpID taken
        // from the settings file.
        Assert.StartsWith("[WebMethod]\r\npublic string CheckSN(string sn,string eqpID)", MESHelper.dictNameToMesMethod["CheckSN"].MakeDebugCode());
    }
}

// Apart from MesTests so that its wait of the request's Timeout (100 s) runs beside the other tests.
public class MesTimeOutTests
{
    [Fact]
    public void MesThatAcceptsButNeverAnswersGivesTimeOut()
    {
        // Port 0 lets the system pick a free port. The started listener lets connections complete
        // but never reads or replies, so the request waits for its Timeout.
        TcpListener silentMes = new TcpListener(IPAddress.Loopback, 0);
        silentMes.Start();
        try
        {
            string url = "http://localhost:" + ((IPEndPoint)silentMes.LocalEndpoint).Port + "/MesService.asmx";
            XmlNode resultNode;
            // An empty parameter list is enough, since no answer ever arrives.
            Assert.Equal(MESResult.TimeOut, MesMethod.CallWebService(url, "CheckSN", new List<SoapParameter>(), out resultNode));
        }
        finally
        {
            silentMes.Stop();
        }
    }
}
