/*
 * Tests the storage-service clients against the stub. There is the StorageServiceHelper client,
 * built once per test with the stub URL and the test account's keys, and the configuration,
 * content and administration proxy clients. Proxy requests go through Signed, which sets the API
 * key and signs with the private key; other tests sign with wrong keys or tokens and expect
 * SenderFault codes. Accounts and the keep, drop, content and reports buckets come from the stub
 * command line in StubServer, and each test here works on its own buckets or accounts.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;
using Valdemex.StorageService.Contract;
using Valdemex.StorageService.Contract.Request.Bucket;
using Valdemex.StorageService.Contract.Request.Configuration;
using Valdemex.StorageService.Contract.Request.Content;
using Valdemex.StorageService.Proxy;
using StorageServiceHelper;
using Xunit;

namespace Valdemex.Tests
{
    public class StorageProxyTests : IClassFixture<StubServer>
    {
        private readonly StubServer stub;
        /// <summary>
        /// Built in the constructor, so every test gets a client already set up with the stub URL
        /// and the test account's key pair.
        /// </summary>
        private readonly StorageServiceClient storage;

        public StorageProxyTests(StubServer stub)
        {
            this.stub = stub;
            storage = new StorageServiceClient { StorageServiceURL = stub.Url, ApiPublicKey = StubServer.ApiKey, ApiPrivateKey = StubServer.PrivateKey };
        }

        /// <summary>
        /// ApiKey is set before signing, and the object that ComputeSignature returns is the one
        /// passed on.
        /// </summary>
        private T Signed<T>(T request) where T : Valdemex.StorageService.Contract.Request.SignedRequest
        {
            request.ApiKey = StubServer.ApiKey;
            return request.ComputeSignature<T>(StubServer.PrivateKey);
        }

        [Fact]
        public void ListsBucketsAndUnsubscribesOne()
        {
            // "drop" is checked to be listed before it is unsubscribed, so its absence afterwards
            // comes from the unsubscribe.
            Assert.Contains("drop", storage.GetBucketList());

            using (var client = new ConfigurationServiceClient(stub.Url))
            {
                // After the unsubscribe, the listing still has "keep" but no longer "drop".
                client.UnsubscribeBucket(Signed(new UnsubscribeBucket { Bucket = "drop" }));
                var buckets = client.GetBuckets(Signed(new ListBuckets())).Select(b => b.BucketName).ToList();
                Assert.Contains("keep", buckets);
                Assert.DoesNotContain("drop", buckets);
            }
        }

        [Fact]
        public void ListsDeletesAndRestoresContent()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "hello");
            // The upload only reads, so a report still open for reading elsewhere is sent.
            using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(System.Net.HttpStatusCode.OK, storage.UploadFile("content", "a.txt", file, "text/plain"));
            // The local copy is removed, so later checks see only what the stub stored.
            File.Delete(file);

            using (var client = new ContentServiceClient(stub.Url))
            {
                // Reads the first page (up to 10 items) and expects exactly one item. It copies
                // that item's fields and the total count so the status can be compared again after
                // each change.
                Func<ContentDTOView> find = () =>
                {
                    var page = client.GetContents(Signed(new GetContents { Bucket = "content", Offset = 0, MaxResult = 10 }));
                    var c = page.Contents.Single();
                    return new ContentDTOView { Key = c.Key, Length = c.Length, Status = c.Status, Total = page.TotalCount };
                };
                var listed = find();
                Assert.Equal("a.txt", listed.Key);
                // 5 is the byte length of "hello".
                Assert.Equal(5, listed.Length);
                Assert.Equal(1, listed.Total);

                client.Delete(Signed(new Delete { Bucket = "content", Key = "a.txt" }));
                // After Delete the item is still listed, now with status REMOVED; Restore brings
                // it back to UNLOCKED.
                Assert.Equal("REMOVED", find().Status);

                client.Restore(Signed(new Restore { Bucket = "content", Key = "a.txt" }));
                Assert.Equal("UNLOCKED", find().Status);
            }
        }

        /// <summary>
        /// Holds the fields that find copies from a content page, so assertions don't depend on the
        /// proxy's types.
        /// </summary>
        private class ContentDTOView
        {
            public string Key; public int Length; public string Status; public long Total;
        }

        [Fact]
        public void AccountCallsCarryTheToken()
        {
            // The stub was started with this token (sent as base64) and with test-key owned by
            // Product.
            using (var admin = new AdministrationServiceClient(stub.Url, StubServer.Token, new Guid(StubServer.Product)))
            {
                Assert.Contains(admin.GetAllStorageAccounts(), a => a.ApiKey == StubServer.ApiKey && a.ProductId == new Guid(StubServer.Product));
                // Only other-key belongs to OtherProduct.
                Assert.Equal(new[] { StubServer.OtherApiKey }, admin.GetStorageAccountsByProduct(StubServer.OtherProduct).Select(a => a.ApiKey));
                Assert.Contains(new Guid(StubServer.OtherProduct), admin.GetDistinctProducts());

                // The reset key must differ from "other-private", the key other-key was given on
                // the stub command line.
                var reset = admin.ResetPrivateKey(StubServer.OtherApiKey);
                Assert.NotEqual("other-private", reset.ApiKeyPrivate);
                Assert.False(reset.PendingActivation);
            }

            // A one-byte token the stub doesn't know makes every administration call fail as
            // Unauthorized.
            using (var stranger = new AdministrationServiceClient(stub.Url, new byte[] { 9 }))
            {
                var fault = Assert.Throws<FaultException<SenderFault>>(() => stranger.GetAllStorageAccounts());
                Assert.Equal((int)SenderFaultErrorCode.Unauthorized, fault.Detail.ErrorNumber);
            }
        }

        [Fact]
        public void WrongPrivateKeyIsASenderFault()
        {
            using (var client = new ConfigurationServiceClient(stub.Url))
            {
                // Signing with the wrong private key is refused as InvalidSignature and marked as
                // the sender's fault.
                var request = new ListBuckets { ApiKey = StubServer.ApiKey }.ComputeSignature<ListBuckets>("not-the-key");
                var fault = Assert.Throws<FaultException<SenderFault>>(() => client.GetBuckets(request));
                Assert.Equal((int)SenderFaultErrorCode.InvalidSignature, fault.Detail.ErrorNumber);
                Assert.True(fault.Detail.IsSenderFault);
            }
        }
    }
}
