namespace Valdemex.StorageService.Contract.Attribute.Service
{
    /// <summary>
    /// Ask the ServiceDispatcher to validate all the param of a Request.
    /// </summary>
    public class ValidateRequestAttribute : System.Attribute
    {
    }
}
