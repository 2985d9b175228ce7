using Microsoft.AspNetCore.Identity;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Password hashes, handed on to ASP.NET Core Identity's hasher.
/// </summary>
public class PasswordHasher
{
    private readonly PasswordHasher<object> _hasher = new();

    public string HashPassword(string password)
    {
        return _hasher.HashPassword(this, password);
    }

    public bool VerifyHashedPassword(string hashedPassword, string providedPassword)
    {
        return !string.IsNullOrEmpty(hashedPassword)
               && _hasher.VerifyHashedPassword(this, hashedPassword, providedPassword) != PasswordVerificationResult.Failed;
    }
}
