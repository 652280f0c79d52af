// Stands in for the EmailValidation library's EmailValidator: a plain stand-in written from this
// program's callers. A syntactic check of an address: a dot-atom or quoted local part of at most
// 64 characters, '@', then a host name (labels of letters, digits and inner hyphens) or an
// address literal such as [192.168.0.1] or [IPv6:::1].
using System;
using System.Net;
using System.Net.Sockets;

namespace EmailValidation
{
    public static class EmailValidator
    {
        private const string AtomCharacters = "!#$%&'*+-/=?^_`{|}~";

        public static bool Validate(string email, bool allowTopLevelDomains = false, bool allowInternational = false)
        {
            if (email == null)
            {
                throw new ArgumentNullException(nameof(email));
            }
            var at = email.LastIndexOf('@');
            if (at <= 0 || at == email.Length - 1 || email.Length > 254)
            {
                return false;
            }
            var local = email.Substring(0, at);
            var domain = email.Substring(at + 1);
            return local.Length <= 64
                && (IsDotAtom(local, allowInternational) || IsQuoted(local, allowInternational))
                && (IsAddressLiteral(domain) || IsHostName(domain, allowTopLevelDomains, allowInternational));
        }

        private static bool IsAtomChar(char c, bool allowInternational)
        {
            return c < 128 ? char.IsLetterOrDigit(c) || AtomCharacters.IndexOf(c) >= 0 : allowInternational;
        }

        private static bool IsDotAtom(string text, bool allowInternational)
        {
            if (text.StartsWith(".") || text.EndsWith(".") || text.Contains(".."))
            {
                return false;
            }
            foreach (var c in text)
            {
                if (c != '.' && !IsAtomChar(c, allowInternational))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsQuoted(string text, bool allowInternational)
        {
            if (text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"')
            {
                return false;
            }
            for (var i = 1; i < text.Length - 1; i++)
            {
                var c = text[i];
                if (c == '\\')
                {
                    i++;
                    if (i >= text.Length - 1)
                    {
                        return false;
                    }
                }
                else if (c == '"' || c < 32 || c == 127 || (c >= 128 && !allowInternational))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsHostName(string domain, bool allowTopLevelDomains, bool allowInternational)
        {
            var labels = domain.Split('.');
            if (domain.Length > 253 || (labels.Length < 2 && !allowTopLevelDomains))
            {
                return false;
            }
            foreach (var label in labels)
            {
                if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
                {
                    return false;
                }
                foreach (var c in label)
                {
                    var ok = c < 128 ? char.IsLetterOrDigit(c) || c == '-' : allowInternational;
                    if (!ok)
                    {
                        return false;
                    }
                }
            }
            // A top-level domain is never all digits.
            var last = labels[labels.Length - 1];
            foreach (var c in last)
            {
                if (!char.IsDigit(c))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsAddressLiteral(string domain)
        {
            if (domain.Length < 3 || domain[0] != '[' || domain[domain.Length - 1] != ']')
            {
                return false;
            }
            var literal = domain.Substring(1, domain.Length - 2);
            if (literal.StartsWith("IPv6:", StringComparison.OrdinalIgnoreCase))
            {
                // IPAddress.TryParse takes forms such as a %-zone suffix, so this stub can accept
                // IPv6 literals that the library's own literal parser turns down.
                return IPAddress.TryParse(literal.Substring(5), out var v6) && v6.AddressFamily == AddressFamily.InterNetworkV6;
            }
            var parts = literal.Split('.');
            return parts.Length == 4 && Array.TrueForAll(parts, p => p.Length is > 0 and <= 3 && int.TryParse(p, out var n) && n <= 255 && p.Trim() == p && char.IsDigit(p[0]));
        }
    }
}
