using Valdemex.StorageService.Contract.Request;

namespace Valdemex.StorageService.Contract.Validator
{
    public class SignatureValidator
    {
        public bool Validate(SignedRequest request, string apiSecretKey)
        {
            string originalSignature = request.Signature;
            string computedSignature = SignatureBuilder.ComputeSignature(request, apiSecretKey);
            // A null signature on the request never matches a non-null computed one.
            if (computedSignature == null || originalSignature == null || computedSignature.Length != originalSignature.Length)
                return string.Equals(computedSignature, originalSignature);

            // Every character is compared whatever the others hold, so the time taken does not
            // tell how much of the signature matches.
            int difference = 0;
            for (int i = 0; i < computedSignature.Length; i++)
                difference |= computedSignature[i] ^ originalSignature[i];
            return difference == 0;
        }
    }
}
