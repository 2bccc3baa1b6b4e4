namespace Valdemex.StorageService.Contract.Attribute.Service
{
    /// <summary>
    /// Ask the SignatureAttribute to validate signature of the request at Send/Receive
    /// </summary>
    public class ValidateSignatureAttribute : System.Attribute
    {
    }
}
