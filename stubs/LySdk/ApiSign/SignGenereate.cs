/*
 * Stand-in for the LY SDK's request signer (TorlaVexZip.LySdk.ApiSign). The merchant's RSA key is
 * not available, so it signs with an RSA key made for this process: the non-empty parameters
 * except "sign", in key order, are joined as k=v&k=v and signed with SHA256withRSA ("RSA2"),
 * Base64 encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TorlaVexZip.LySdk.ApiSign
{
    public static class SignGenereate
    {
        private static readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

        public static string CreateRequestMySign(SortedDictionary<string, string> parameters)
        {
            string content = string.Join("&", parameters
                .Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key + "=" + p.Value));
            lock (rsa)
            {
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(content), CryptoConfig.MapNameToOID("SHA256")));
            }
        }
    }
}
