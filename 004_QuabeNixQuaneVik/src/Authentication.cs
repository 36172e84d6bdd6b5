/*
 * Holds the credentials a deployment runs under: either the current account or a named user with a
 * secure password.
 */
using System;
using System.Security;
using QuabeNix.Foundation;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  public sealed class Authentication {
    public Authentication() {
      UseCurrent = true;
      UserName = "";
      Password = Encryption.ToSecureString("");
    }

    public SecureString Password { get; set; }
    public bool UseCurrent { get; set; }
    public string UserName { get; set; }

    public void CopyFrom(Authentication authentication) {
      UserName = authentication.UserName;
      UseCurrent = authentication.UseCurrent;
      // The password is copied so that the two instances don't share one SecureString; a null
      // Password on the source throws here.
      Password = authentication.Password.Copy();
    }

    public override string ToString() {
      // Only the other account's user name is shown; the password never appears.
      if (!UseCurrent) return "Use Other ({0})".FormatWith(UserName);
      return "Use Current ({0}\\{1})".FormatWith(Environment.UserDomainName, Environment.UserName);
    }
  }
}
