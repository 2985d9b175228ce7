using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.DocumentDb;

internal class DocumentVersionTokenProvider
{
    private readonly DocumentDatabase _documentDatabase;
    private string _cachedMD5;
    private bool _isCacheValid;
    private string _key;

    public DocumentVersionTokenProvider(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        DeriveKeyIfNeeded();
    }

    private void DeriveKeyIfNeeded()
    {
        _key = ResourceStrings.GetString(23984);
    }

    public async Task<string> GetVersionTokenAsync()
    {
        if (!_isCacheValid)
        {
            var userMetadata = await _documentDatabase.GetMetadataAsync(ResourceStrings.GetString(24004), DocumentQuery.All).ToArrayAsync().ConfigureAwait(false);
            var lastModifiedTime = userMetadata.MinBy(m => m.UpdatedUtcTime)?.UpdatedUtcTime;
            var versionIdentifier = lastModifiedTime is null ? (DateOnly?)null : DateOnly.FromDateTime(lastModifiedTime.Value);

            if (versionIdentifier is null)
            {
                _cachedMD5 = null;
            }
            else
            {
                var versionNumberBytes = BitConverter.GetBytes(versionIdentifier.Value.DayNumber);
                _cachedMD5 = CreateHmacSha256MD5(versionNumberBytes);
            }

            _isCacheValid = true;
        }
        return _cachedMD5;
    }

    private string CreateHmacSha256MD5(byte[] bytes)
    {
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_key));
        var hash = hmac.ComputeHash(bytes);
        return Convert.ToBase64String(bytes) + ResourceStrings.GetString(23949) + Convert.ToBase64String(hash);
    }
}
