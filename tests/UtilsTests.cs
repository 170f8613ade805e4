/*
 * Tests the shared utilities: a settings round trip in which printer names are unique only by
 * exact case, helper paths resolved beside the executable, and Download against a local HTTP
 * listener, which returns the body or logs the status and throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PrintServer.Common.Tests;

public class UtilsTests
{
    [Fact]
    public void SettingsSaveOverwritesAndLoadReadsBack()
    {
        // The temporary file already exists, so the second Save must replace the first printer
        // list rather than add to it.
        var file = Path.GetTempFileName();
        var settings = new PrinterAssociationSettings();
        settings.Printers.Add(new PrinterEntry { PrinterName = "A printer with a longer name", DocTypes = ["doc", "label", "label-zpl"] });
        settings.Save(file);
        settings = new PrinterAssociationSettings();
        Assert.True(settings.Printers.Add(new PrinterEntry { PrinterName = "Zebra", DocTypes = ["label", "label-zpl"] }));
        // Names are compared by exact case: the lowercase name is a separate entry, while the
        // repeated name below is rejected and the first entry's doc types are kept.
        Assert.True(settings.Printers.Add(new PrinterEntry { PrinterName = "zebra" }));
        Assert.False(settings.Printers.Add(new PrinterEntry { PrinterName = "Zebra", DocTypes = ["doc"] }));
        settings.Save(file);

        var loaded = PrinterAssociationSettings.Load(file).Printers;
        File.Delete(file);
        Assert.Equal(2, loaded.Count);
        Assert.Equal(["label", "label-zpl"], loaded.Single(p => p.PrinterName == "Zebra").DocTypes);
        Assert.Empty(loaded.Single(p => p.PrinterName == "zebra").DocTypes);
        // Once the file is deleted, Load throws instead of returning empty settings.
        Assert.Throws<FileNotFoundException>(() => PrinterAssociationSettings.Load(file));
    }

    [Fact]
    public void PathsLieBesideTheExecutable()
    {
        var dir = Path.GetDirectoryName(Application.ExecutablePath);
        // Moving the working directory shows that the paths follow the executable's folder, not
        // the current directory.
        Environment.CurrentDirectory = Path.GetTempPath();
        Assert.Equal(Path.Combine(dir, "PrintHandler.exe"), Utils.GetPrintHandlerExePath());
        Assert.Equal(Path.Combine(dir, "SumatraPDF-3.4.6-64.exe"), Utils.GetPdfViewer());
        Assert.Equal(Path.Combine(dir, "printerAssociation.xml"), Utils.GetConfigPath());
    }

    [Fact]
    public async Task DownloadReturnsBodyAndLogsErrors()
    {
        // Port 0 makes the OS choose a free port, and the TCP listener is stopped at once so that
        // the HTTP listener can use it.
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
        tcp.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(() =>
        {
            // Answers exactly two requests, one for each Download call below; /missing gets a 404
            // that still has a body.
            for (var i = 0; i < 2; i++)
            {
                var context = listener.GetContext();
                var path = context.Request.Url.AbsolutePath;
                context.Response.StatusCode = path == "/missing" ? 404 : 200;
                var body = Encoding.UTF8.GetBytes("body of " + path);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
        var console = new StringWriter();
        Console.SetOut(console);

        Assert.Equal("body of /doc.pdf", Encoding.UTF8.GetString(await Utils.Download(url + "doc.pdf")));
        // A successful download writes nothing to the console.
        Assert.Equal("", console.ToString());
        await Assert.ThrowsAsync<HttpRequestException>(() => Utils.Download(url + "missing"));
        Assert.Contains("404", console.ToString());
    }
}
