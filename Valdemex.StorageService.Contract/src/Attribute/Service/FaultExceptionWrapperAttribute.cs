namespace Valdemex.StorageService.Contract.Attribute.Service
{
    /// <summary>
    /// Ask the ServiceDispatcher to autowrap an Exception into an FaultException.
    /// </summary>
    /// <remarks>Only usefull if the method throw a custom Exception, to hide the Exception</remarks>
    public class FaultExceptionWrapperAttribute : System.Attribute
    {
    }
}
