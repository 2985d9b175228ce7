/*
 * Keeps ASP.NET Core data protection key XML as encrypted files in a "DataProtection" folder under
 * the configured data directory. StoreElement checks the friendly name, creates the folder when
 * needed, encrypts the element with XmlCipher and writes it as friendlyName.xml, replacing any
 * file of that name. GetAllElements decrypts each top-level .xml file in that folder. A file that
 * cannot be read or decrypted is logged and skipped, so one bad file does not stop the rest from
 * loading. The folder path is rebuilt from settings on every call.
 */
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Server.Authentication.ManicTime;

// ReSharper disable once CheckNamespace

internal class FileXmlRepository : IXmlRepository
{
    private readonly IGlobalAppSettingsSnapshot _appSettings;
    private readonly ILogger _logger;

    public FileXmlRepository(IGlobalAppSettingsSnapshot appSettings, ILoggerFactory loggerFactory)
    {
        _appSettings = appSettings;
        // Log entries are written under the ManicTimeAuthenticationModule category, not this
        // class.
        _logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();
    }

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var dataProtectionDir = GetDataProtectionDir();
        if (!dataProtectionDir.Exists)
        {
            // No folder means no keys have been stored yet, so reading returns an empty set and
            // does not create the folder.
            return Array.Empty<XElement>();
        }

        return dataProtectionDir
            .EnumerateFileSystemInfos("*.xml", SearchOption.TopDirectoryOnly)
            .Select(GetElementFromFileSystemInfo)
            .Where(x => x != null)
            .Cast<XElement>()
            .ToArray();
    }

    public void StoreElement(XElement element, string friendlyName)
    {
        string filePath;

        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        // The name becomes the file name, so only letters, digits, '_' and '-' are accepted and it
        // cannot add path separators. For example, "key-1" is written as "key-1.xml" and "../x" is
        // rejected.
        if (string.IsNullOrEmpty(friendlyName) || !friendlyName.All(x => char.IsLetterOrDigit(x) || x == '_' || x == '-'))
        {
            throw new InvalidOperationException("Invalid friendlyName: " + friendlyName + ". Allowed characters A-Z a-z 0-9 _ -");
        }

        var xmlDataProtectionDir = GetDataProtectionDir();

        if (!xmlDataProtectionDir.Exists)
        {
            xmlDataProtectionDir.Create();
        }

        filePath = Path.Combine(xmlDataProtectionDir.FullName, friendlyName + ".xml");
        _logger.LogInformation($"Data protection key {friendlyName} stored to {filePath}");

        var bytes = XmlCipher.EncryptXml(element);
        File.WriteAllBytes(filePath, bytes);
    }

    private XElement? GetElementFromFile(string filePath)
    {
        try
        {
            var bytes = File.ReadAllBytes(filePath);
            return XmlCipher.DecryptXml(bytes);
        }
        catch (Exception ex)
        {
            // Returning null lets the filter in GetAllElements drop this file.
            _logger.LogError(ex, "Reading data protection key from {FilePath} failed! Please delete the file manually.", filePath);
            return null;
        }
    }

    private DirectoryInfo GetDataProtectionDir()
    {
        return new DirectoryInfo(Path.Combine(_appSettings.DataDir(), "DataProtection"));
    }

    private XElement? GetElementFromFileSystemInfo(FileSystemInfo fileSystemInfo)
    {
        return GetElementFromFile(fileSystemInfo.FullName);
    }
}
