/*
 * Validation attributes test a value through IsValid and report any failure through ErrorMessage,
 * a sender fault code and a priority.
 */
namespace Valdemex.StorageService.Contract.Attribute.Protocol
{
    public interface IValidationAttribute
    {
        SenderFaultErrorCode SenderFaultErrorCode { get; set; }
        string ErrorMessage { get; }
        bool IsValid(object value);
        ValidationPriorityCode ValidationPriority { get; set; }
    }
}
