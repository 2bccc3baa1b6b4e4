using Valdemex.StorageService.Contract.Request;

namespace Valdemex.StorageService.Contract.Validator
{
    public class SignatureValidator
    {
        public bool Validate(SignedRequest request, string apiSecretKey)
        {
            string originalSignature = request.Signature;
            string computedSignature = SignatureBuilder.ComputeSignature(request, apiSecretKey);
            // Ordinal comparison; a null signature on the request never matches a non-null
            // computed one.
            return string.Equals(computedSignature, originalSignature);
        }
    }
}
