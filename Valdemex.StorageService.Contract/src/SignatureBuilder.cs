using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Valdemex.StorageService.Contract.Attribute.Protocol;
using Valdemex.StorageService.Contract.Request;

namespace Valdemex.StorageService.Contract
{
    public static class SignatureBuilder
    {
        /// <summary>
        /// Compute a request signature by getting the request body values and the secret key
        /// </summary>
        /// <param name="request">The request on which the signature is to be computed</param>
        /// <param name="apiSecretKey">The secret key</param>
        /// <returns>Return the request signature</returns>
        public static string ComputeSignature(SignedRequest request, string apiSecretKey)
        {
            Dictionary<string, string> body = new Dictionary<string, string>();

            foreach (System.Reflection.PropertyInfo property in request.GetType().GetProperties())
            {
                // Is this property is ignore for singature
                if (property.GetCustomAttributes(typeof (IgnoreForSignatureAttribute), true) != null && property.GetCustomAttributes(typeof(IgnoreForSignatureAttribute), true).Length > 0)
                {
                    continue;
                }

                foreach (DataMemberAttribute dataMemberAttribute in property.GetCustomAttributes(typeof(DataMemberAttribute), true))
                {
                // We need to get the value of the property that we are currently evaluating
                object value = property.GetValue(request, null);

                // Add to the signature. Values are written in the en-US culture, as the signing
                // clients write dates, so both sides sign the same text on any local culture.
                if (value != null)
                    body[dataMemberAttribute.Name] = Convert.ToString(value, CultureInfo.CreateSpecificCulture("en-us"));
            }
            }

            return ComputeSignature(body, apiSecretKey);
        }

        /// <summary>
        /// Compute a signature from the request values and the secret key
        /// </summary>
        public static string ComputeSignature(Dictionary<string, string> body, string apiSecretKey)
        {
            StringBuilder stringSig = new StringBuilder();

            foreach (string key in body.Keys.OrderBy(k => k))
            {
                stringSig.Append(string.Format("{0}{1}", key.ToLower(), body[key]));
            }
            // the concatenation of all the request parameter with the secret key
            stringSig.Append(apiSecretKey);

            // make the signature
            return Hash(stringSig.ToString());
        }

        /// <summary>
        /// Return a hash of the string
        /// </summary>
        private static string Hash(string body)
        {
            // Get the hashed bytes
            byte[] hashedBytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(body));

            // result stringbuilder
            StringBuilder stringBuilder = new StringBuilder();

            // For each byte of the array, format it in hexadecimal and append in the string builder.
            foreach (byte currentByte in hashedBytes)
            {
                stringBuilder.AppendFormat("{0:x2}", currentByte);
            }

            // return the hash string
            return stringBuilder.ToString();
        }
    }
}
