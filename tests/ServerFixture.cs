// Hosts the stand-in server (stubs/Server) in this test process as the HTTP proxy of every request, and keeps the
// isolated store in a temporary folder. Shared by the test projects: <Compile Include="..\ServerFixture.cs" />.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

public class ServerFixture : IDisposable
{
    public string DataHome { get; private set; }

    public ServerFixture()
    {
        DataHome = Path.Combine(Path.GetTempPath(), "galrinia-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        var proxy = new WebProxy("http://127.0.0.1:" + Stubs.Server.Start());
        WebRequest.DefaultWebProxy = proxy;
        HttpClient.DefaultProxy = proxy;
    }

    public void Dispose()
    {
        try { Directory.Delete(DataHome, true); } catch (IOException) { }
    }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
