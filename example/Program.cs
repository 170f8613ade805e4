/*
 * Saves two printer associations that split the protocol doc types between them, loads them back
 * and prints each one, then prints the helper paths, the protocol scheme and routes, and a
 * download's size.
 */
using System;
using System.Linq;
using PrintServer.Common;

var settings = new PrinterAssociationSettings();
settings.Printers.Add(new PrinterEntry { PrinterName = "Office laser", DocTypes = [PrintProtocols.DocTypes[0]] });
settings.Printers.Add(new PrinterEntry { PrinterName = "Zebra", DocTypes = [.. PrintProtocols.DocTypes.Skip(1)] });
settings.Save(Utils.GetConfigPath());

foreach (var printer in PrinterAssociationSettings.Load(Utils.GetConfigPath()).Printers)
    Console.WriteLine($"{printer.PrinterName}: {string.Join(", ", printer.DocTypes)}");
Console.WriteLine($"Print handler: {Utils.GetPrintHandlerExePath()}");
Console.WriteLine($"PDF viewer: {Utils.GetPdfViewer()}");
Console.WriteLine($"Scheme: {PrintProtocols.Scheme}, routes: {string.Join(", ", PrintProtocols.Routes)}");
// Requires a URL as the first argument; without one, args[0] throws.
Console.WriteLine($"Downloaded {(await Utils.Download(args[0])).Length} bytes");
