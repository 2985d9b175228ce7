using System.ComponentModel;

/// <summary>
/// Holds information about a valid license key for a licensed application.
/// </summary>
internal class ProductLicense : System.ComponentModel.License
{
    private readonly string _licenseKey;
    /// <summary>
    /// Key, quantity and name are fixed at construction because the class exposes no setters.
    /// </summary>
    private readonly int _quantity;
    private readonly string _name;

    /// <summary>
    /// The values are stored as given, and no checking of key, quantity or name is done here.
    /// </summary>
    public ProductLicense(string key, int quantity, string name)
    {
        _licenseKey = key;
        _quantity = quantity;
        _name = name;
    }

    /// <summary>
    /// The license key.
    /// </summary>
    public override string LicenseKey => _licenseKey;

    /// <summary>
    /// The name of the licensee.
    /// </summary>
    public string LicenseName => _name;

    /// <summary>
    /// The quantity associated with the license.
    /// </summary>
    public int Quantity => _quantity;

    /// <summary>
    /// Overrides License.Dispose.  Licenses are light weight objects that never need to be disposed.
    /// </summary>
    public override void Dispose()
    {
    }
}
