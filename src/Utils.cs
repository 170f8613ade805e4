/*
 * Shared pieces of a print server: an XML-serializable set of printer entries that pairs each
 * printer name with its accepted document types, fixed protocol constants, and helpers that build
 * file paths in the running executable's directory and download bytes over HTTP. Load and Save
 * round-trip PrinterAssociationSettings through XmlSerializer, and GetConfigPath yields a path in
 * the executable's directory that can be handed to either.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrintServer.Common;

/// <summary>
/// Printer association config that can be serialized.
/// </summary>
[Serializable]
public class PrinterAssociationSettings
{
    /// <summary>
    /// Load from XML file.
    /// </summary>
    public static PrinterAssociationSettings Load(string fileName)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PrinterAssociationSettings));

        // FileMode.Open throws if the file does not exist, so a missing config surfaces as an
        // exception rather than empty settings.
        using var file = new FileStream(fileName, FileMode.Open);
        return (PrinterAssociationSettings)serializer.Deserialize(file)!;
    }

    /// <summary>
    /// Save to XML file.
    /// </summary>
    public void Save(string fileName)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());
        using TextWriter writer = new StreamWriter(fileName);

        // StreamWriter replaces any existing file, so each save rewrites the whole config.
        serializer.Serialize(writer, this);
    }

    /// <summary>
    /// All printers' settings.
    /// </summary>
    public HashSet<PrinterEntry> Printers { get; set; } = [];
}

[Serializable]
public class PrinterEntry : IEquatable<PrinterEntry>
{
    /// <summary>
    /// The printer name.
    /// </summary>
    public string PrinterName { get; set; } = string.Empty;

    /// <summary>
    /// A list of accepted document types.
    /// </summary>
    public HashSet<string> DocTypes { get; set; } = [];

    /// <summary>
    /// Hash and equality both use only PrinterName with case-sensitive comparison, so DocTypes
    /// never affect identity.
    /// </summary>
    public override int GetHashCode()
    {
        return this.PrinterName.GetHashCode();
    }

    public bool Equals(PrinterEntry? other)
    {
        return this.PrinterName == other!.PrinterName;
    }
}

public class PrintProtocols
{
    public static readonly string Scheme = "aeprint";

    public static readonly string[] Routes = ["pdf", "base64"];

    public static readonly string[] DocTypes = ["doc", "label", "label-zpl", "large-label-zpl"];
}

public class Utils
{
    public static string GetPrintHandlerExePath()
    {
        var dirName = Path.GetDirectoryName(Path.GetFullPath(System.Windows.Forms.Application.ExecutablePath));
        // GetDirectoryName returns null for a root path, which is reported as a
        // FileNotFoundException naming the executable path.
        return dirName == null ? throw new FileNotFoundException(System.Windows.Forms.Application.ExecutablePath) : Path.Combine(dirName, "PrintHandler.exe");
    }

    public static string GetPdfViewer()
    {
        return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(System.Windows.Forms.Application.ExecutablePath))!, "SumatraPDF-3.4.6-64.exe");
    }

    public static string GetConfigPath()
    {
        return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(System.Windows.Forms.Application.ExecutablePath))!, "printerAssociation.xml");
    }

    public static async Task<Byte[]> Download(string url)
    {
        using HttpClient httpClient = new(); 
        using var httpResult = await httpClient.GetAsync(url);
        // This text is the response's status line and headers, not its body, and serves as the log
        // line and exception message.
        var stringResult = httpResult.ToString(); 
        // Responses of 400 and above are logged and thrown, so an error body is never returned as
        // the document.
        if ((int)httpResult.StatusCode >= 400) 
        {
            Console.WriteLine(stringResult);
            throw new HttpRequestException(stringResult);
        }

        // Statuses below 400 return the entire body buffered in memory.
        return await httpResult.Content.ReadAsByteArrayAsync(); 
    } 
}
