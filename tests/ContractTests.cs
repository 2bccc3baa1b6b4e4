/*
 * Tests the storage service contract: attribute validation of requests, MD5 request signatures and
 * their check, the privilege lists of ValidateTokenAttribute, and the JSON fault path, both
 * through a live host with the JSON fault channel factory and through the fault surrogate alone.
 * The live test borrows CommonWcfTests.Host.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;
using Valdemex.StorageService.Contract;
using Valdemex.StorageService.Contract.Attribute.Service;
using Valdemex.StorageService.Contract.Privilege;
using Valdemex.StorageService.Contract.Request.Bucket;
using Valdemex.StorageService.Contract.Request.Configuration;
using Valdemex.StorageService.Contract.Request.Content;
using Valdemex.StorageService.Contract.Request.Download;
using Valdemex.StorageService.Contract.Validator;
using Valdemex.StorageService.Contract.WCF;
using Xunit;

namespace Valdemex.Tests
{
    [ServiceContract]
    public interface IFaulting
    {
        [OperationContract, WebGet(UriTemplate = "fail?sender={sender}", ResponseFormat = WebMessageFormat.Json)]
        string Fail(bool sender);

        [OperationContract, WebGet(UriTemplate = "plain", ResponseFormat = WebMessageFormat.Json)]
        string Plain();
    }

    public class Faulting : IFaulting
    {
        public string Fail(bool sender)
        {
            if (sender)
                throw SenderFault.CreateFaultException(new SenderFault((int)SenderFaultErrorCode.InvalidKey, "no such key"));
            throw ReceiverFault.GenerateUnexpectedReceiverFaultException();
        }

        public string Plain() { throw new FaultException("no detail"); }
    }

    public class ContractTests
    {
        /// <summary>
        /// Runs the attribute validator, requires a SenderFault refusal and returns its detail for
        /// the caller to check.
        /// </summary>
        private static SenderFault Refusal(object request)
        {
            return Assert.Throws<FaultException<SenderFault>>(() => new AttributeValidator().Validate(request)).Detail;
        }

        [Fact]
        public void ValidatorReportsTheFirstFailingAttributeByPriority()
        {
            // With Bucket absent, the missing-parameter check fires ahead of the bucket name
            // format check.
            var missing = Refusal(new SANSubscribeBucket { ApiKey = "k", Signature = "s" });
            Assert.Equal((int)SenderFaultErrorCode.MissingRequiredParameter, missing.ErrorNumber);
            Assert.Equal("Bucket name is missing", missing.Description);

            // The slash breaks the bucket name format.
            var badName = Refusal(new SANSubscribeBucket { ApiKey = "k", Signature = "s", Bucket = "a/b" });
            Assert.Equal((int)SenderFaultErrorCode.BadBucketNameFormat, badName.ErrorNumber);

            // An expiry one minute in the past is refused as an expired URL.
            var expired = Refusal(new Download { ApiKey = "k", Signature = "s", Key = "x", Bucket = "b", ExpireDateTime = DateTime.UtcNow.AddMinutes(-1) });
            Assert.Equal((int)SenderFaultErrorCode.UrlExpired, expired.ErrorNumber);

            // A complete request passes without throwing, with a slash allowed inside the key.
            new AttributeValidator().Validate(new GetUploadInformation { ApiKey = "k", Signature = "s", Bucket = "b", Key = "dir/file.txt", Mime = "text/plain" });
        }

        [Fact]
        public void SignatureCoversDataMemberNamesInOrderButNotTheSignature()
        {
            var request = new GetContents { ApiKey = "k", Bucket = "b", Offset = 0, MaxResult = 10 }.ComputeSignature<GetContents>("p");
            // Data member names and values are concatenated with names in alphabetical order,
            // api_key, bucket, maxresult then offset, then the private key, and MD5-hashed to
            // lowercase hex; the Signature member itself is left out.
            string expected = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("api_keykbucketbmaxresult10offset0p")).Select(b => b.ToString("x2")));
            Assert.Equal(expected, request.Signature);

            var validator = new SignatureValidator();
            Assert.True(validator.Validate(request, "p"));
            Assert.False(validator.Validate(request, "other"));
            request.Offset = 1;
            // Any field change after signing, here Offset, breaks the signature.
            Assert.False(validator.Validate(request, "p"));

            // A download link signed as the report uploader signs it is valid on a server of another culture.
            DateTime expire = new DateTime(2030, 1, 2, 15, 4, 5);
            // The expiry is signed as its en-US general format, as the uploader writes it.
            var link = new System.Collections.Generic.Dictionary<string, string>
                { { "api_key", "k" }, { "key", "x" }, { "bucket", "b" }, { "expire", expire.ToString("G", new System.Globalization.CultureInfo("en-US")) } };
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // With the thread culture switched to fr-FR, the validator still has to format
            // ExpireDateTime the en-US way for the signature to match.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                var download = new Download { ApiKey = "k", Key = "x", Bucket = "b", ExpireDateTime = expire, Signature = SignatureBuilder.ComputeSignature(link, "p") };
                Assert.True(validator.Validate(download, "p"));
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void ValidateTokenKeepsThePrivilegesInOrder()
        {
            // ListOfAllowedPrivileges holds the attribute's privilege strings parsed into Guids,
            // in declaration order.
            var attribute = (ValidateTokenAttribute)typeof(IAccount).GetMethod("GetStorageAccountsByProduct")
                .GetCustomAttributes(typeof(ValidateTokenAttribute), true).Single();
            Assert.Equal(new[] { new Guid(StorageServicePrivilege.STORAGE_SERVICE_ADMIN), new Guid(StorageServicePrivilege.STORAGE_SERVICE_ACCOUNT_USER) },
                         attribute.ListOfAllowedPrivileges);
            Assert.Throws<ArgumentException>(() => new ValidateTokenAttribute());
            // The attribute constructor refuses an empty privilege list and a string that is not a
            // GUID.
            Assert.Throws<FormatException>(() => new ValidateTokenAttribute("not-a-guid"));
        }

        [Fact]
        public void JsonFaultsComeBackAsTypedFaultExceptions()
        {
            string url;
            // JSONFaultBehavior writes faults as JSON on the server; the channel factory reads
            // them back into typed FaultExceptions.
            var host = CommonWcfTests.Host(typeof(Faulting), typeof(IFaulting), new JSONFaultBehavior(), out url);
            try
            {
                using (var factory = new WebHttpJSONFaultChannelFactory<IFaulting>(new Uri(url)))
                {
                    var channel = factory.CreateChannel();
                    var sender = Assert.Throws<FaultException<SenderFault>>(() => channel.Fail(true));
                    Assert.Equal((int)SenderFaultErrorCode.InvalidKey, sender.Detail.ErrorNumber);
                    // The client exception message is the sender fault's description.
                    Assert.Equal("no such key", sender.Message);

                    var receiver = Assert.Throws<FaultException<ReceiverFault>>(() => channel.Fail(false));
                    Assert.Equal(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER, receiver.Detail.ErrorNumber);

                    var plain = Assert.Throws<FaultException<ReceiverFault>>(() => channel.Plain());
                    // A fault without detail reaches the client as the generic ReceiverFault.
                    Assert.Equal(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER, plain.Detail.ErrorNumber);
                }
            }
            finally { host.Close(); }

            // The surrogate writes a fault as its detail, so it reads back as the same typed fault.
            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(
                typeof(FaultException), new Type[0], int.MaxValue, false, new FaultExceptionDataContractSurrogate(), false);
            var stream = new System.IO.MemoryStream();
            serializer.WriteObject(stream, SenderFault.CreateFaultException(new SenderFault((int)SenderFaultErrorCode.InvalidKey, "no such key")));
            // Rewound so ReadObject starts from the serialized bytes.
            stream.Position = 0;
            var read = Assert.IsType<FaultException<SenderFault>>(serializer.ReadObject(stream));
            Assert.Equal((int)SenderFaultErrorCode.InvalidKey, read.Detail.ErrorNumber);
            Assert.Equal("no such key", read.Detail.Description);
        }
    }
}
