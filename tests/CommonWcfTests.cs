/*
 * Tests the Valdemex.Common.WCF extensions against real hosts on free local URLs, driving them by
 * raw HTTP GET, WCF client channels, or by calling the extension objects directly. The service
 * contracts and classes at the top are fixtures: each exercises one behavior, fault path or
 * container integration. Host also serves ContractTests. The Castle and Unity tests rely on a
 * container set up before the host opens to supply the service instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Unity;
using Valdemex.Common.WCF.Extensions.BehaviorExtensions;
using Valdemex.Common.WCF.Extensions.ErrorHandlers;
using Valdemex.Common.WCF.Extensions.TransportBinding;
using Valdemex.Common.WCF.ServiceBehaviors;
using Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior;
using Xunit;

namespace Valdemex.Tests
{
    [ServiceContract]
    public interface ICalc
    {
        /// <summary>
        /// v binds to an int array and n to a nullable int, types that the query string converter
        /// installed by WebHttpExtBehavior has to handle.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "sum?v={values}&n={extra}", ResponseFormat = WebMessageFormat.Json)]
        string Sum(int[] values, int? extra);

        [OperationContract, WebGet(UriTemplate = "fail?kind={kind}")]
        string Fail(string kind);
    }

    public class Calc : ICalc
    {
        public string Sum(int[] values, int? extra)
        {
            int total = 0;
            foreach (int v in values) total += v;
            // Reports count, total and extra: sum?v=1,2,3&n=7 gives 3:6:7, and the test expects
            // sum?v= to arrive as an empty array with n null, giving 0:0:none.
            return values.Length + ":" + total + ":" + (extra.HasValue ? extra.ToString() : "none");
        }

        /// <summary>
        /// Each kind raises a different failure so the web error handler's mapping can be checked;
        /// any unknown kind ends in a FormatException.
        /// </summary>
        public string Fail(string kind)
        {
            if (kind == "sender") throw SenderFault.CreateFaultException(new SenderFault(300, "bad input"));
            if (kind == "receiver") throw ReceiverFault.GenerateUnexpectedReceiverFaultException();
            if (kind == "plain") throw new FaultException("no detail");
            throw new FormatException("not a number");
        }
    }

    [ServiceContract]
    public interface IGreeter
    {
        [OperationContract, WebGet(UriTemplate = "greet")]
        string Greet();
    }

    [Valdemex.Common.WCF.ServiceBehaviors.WCFCastleBehavior.DependencyInjectionServiceBehavior]
    public class CastleGreeter : IGreeter
    {
        private readonly string name;
        /// <summary>
        /// WCF would use this constructor, so a response naming the container's text proves the
        /// instance came from the container instead.
        /// </summary>
        public CastleGreeter() : this("constructed by WCF") { }
        public CastleGreeter(string name) { this.name = name; }
        public string Greet() { return name; }
    }

    [Valdemex.Common.WCF.ServiceBehaviors.WCFUnityBehavior.DependencyInjectionServiceBehavior]
    public class UnityGreeter : IGreeter
    {
        private readonly string name;
        public UnityGreeter() : this("constructed by WCF") { }
        public UnityGreeter(string name) { this.name = name; }
        public string Greet() { return name; }
    }

    [ServiceContract]
    public interface IWorker
    {
        [OperationContract]
        void Run(Exception toThrow, string password);

        /// <summary>
        /// Not an operation contract, so the fault interceptor leaves its exceptions unchanged.
        /// </summary>
        void Helper(Exception toThrow);
    }

    /// <summary>
    /// ArgumentNullException also passes through in the test, so types derived from the allowed one
    /// count as allowed.
    /// </summary>
    [FaultManagement(AllowedExceptionType = typeof(ArgumentException))]
    public class Worker : IWorker
    {
        /// <summary>
        /// Keeps the password argument out of the error log entry written for this method.
        /// </summary>
        [Valdemex.Common.Logging.AutoLog(ExcludedParameters = new[] { "password" })]
        public void Run(Exception toThrow, string password) { throw toThrow; }
        public void Helper(Exception toThrow) { throw toThrow; }
    }

    /// <summary>
    /// No allowed type, so even an ArgumentException is replaced by the generic fault.
    /// </summary>
    [FaultManagement]
    public class StrictWorker : IWorker
    {
        public void Run(Exception toThrow, string password) { throw toThrow; }
        public void Helper(Exception toThrow) { throw toThrow; }
    }

    [ServiceContract]
    public interface IHalfFaulted
    {
        /// <summary>
        /// Declares only ReceiverFault, which EnsureCommonFaultsBehavior refuses when the host
        /// opens.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReceiverFault))]
        void Work();
    }

    [EnsureCommonFaultsBehavior]
    public class HalfFaulted : IHalfFaulted
    {
        public void Work() { }
    }

    [ServiceContract]
    public interface IFaulted
    {
        /// <summary>
        /// Declares both common faults, so the host opens, and the plain exception below comes back
        /// as the generic ReceiverFault.
        /// </summary>
        [OperationContract, FaultContract(typeof(ReceiverFault)), FaultContract(typeof(SenderFault))]
        void Work();
    }

    public class Faulted : IFaulted
    {
        public void Work() { throw new InvalidOperationException("kaput"); }
    }

    public class CommonWcfTests
    {
        /// <summary>
        /// Mono's ServiceHost does not take service behaviors from the service class's attributes,
        /// so the host adds that attribute itself, as a host's configuration would.
        /// </summary>
        internal static WebServiceHost Host(Type service, Type contract, IEndpointBehavior behavior, out string url)
        {
            // The endpoint sits at this base address with an empty relative path, so tests append
            // query paths straight to url.
            url = StubServer.FreeUrl();
            var host = new WebServiceHost(service, new Uri(url));
            foreach (IServiceBehavior attribute in service.GetCustomAttributes(typeof(IServiceBehavior), true))
                host.Description.Behaviors.Add(attribute);
            var endpoint = host.AddServiceEndpoint(contract, new WebHttpBinding(), "");
            // The greeter tests pass null; they need only the service behavior from the class
            // attribute.
            if (behavior != null)
                endpoint.Behaviors.Add(behavior);
            host.Open();
            return host;
        }

        private static Tuple<HttpStatusCode, string> Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // No proxy, so local requests go straight to the test host.
            request.Proxy = null;
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create(response.StatusCode, reader.ReadToEnd());
        }

        [Fact]
        public void WebGetTakesArrayAndNullableQueryParameters()
        {
            string url;
            var host = Host(typeof(Calc), typeof(ICalc), new WebHttpExtBehavior(), out url);
            try
            {
                // The JSON response format wraps the returned string in quotes.
                Assert.Equal("\"3:6:7\"", Get(url + "sum?v=1,2,3&n=7").Item2);
                Assert.Equal("\"0:0:none\"", Get(url + "sum?v=").Item2);
            }
            finally { host.Close(); }
        }

        /// <summary>
        /// Mono's dispatcher does not hand a failed query-string conversion to the error handler,
        /// so the converter's refusal is checked on the converter itself.
        /// </summary>
        [Fact]
        public void QueryStringConverterNamesTheElementItCannotConvert()
        {
            var converter = new AdvancedQueryStringConverter();
            // The message names the element that failed and its zero-based position: x is at index
            // 1.
            var error = Assert.Throws<FormatException>(() => converter.ConvertStringToValue("1,x", typeof(int[])));
            Assert.Equal("Cannot convert value : x (index : 1)", error.Message);
            // Splitting keeps blanks and surrounding spaces, so a trailing comma gives an empty
            // last element.
            Assert.Equal(new[] { "a", " b", "" }, (string[])converter.ConvertStringToValue("a, b,", typeof(string[])));
            Assert.Null(converter.ConvertStringToValue(null, typeof(int?)));
            // Null elements aside, arrays go back out comma-joined.
            Assert.Equal("1,2", converter.ConvertValueToString(new int?[] { 1, 2 }, typeof(int?[])));
        }

        [Fact]
        public void WebErrorHandlerAnswersJsonWithTheFaultsStatus()
        {
            string url;
            var host = Host(typeof(Calc), typeof(ICalc), new WebHttpExtBehavior(), out url);
            try
            {
                var sender = Get(url + "fail?kind=sender");
                // A SenderFault maps to 400 with its number and IsSenderFault in the JSON body.
                Assert.Equal(HttpStatusCode.BadRequest, sender.Item1);
                Assert.Contains("\"ErrorNumber\":300", sender.Item2);
                Assert.Contains("\"IsSenderFault\":true", sender.Item2);

                var receiver = Get(url + "fail?kind=receiver");
                // A ReceiverFault and a FaultException without detail both map to 500 with the
                // generic number 256.
                Assert.Equal(HttpStatusCode.InternalServerError, receiver.Item1);
                Assert.Contains("\"ErrorNumber\":256", receiver.Item2);

                var plain = Get(url + "fail?kind=plain");
                Assert.Equal(HttpStatusCode.InternalServerError, plain.Item1);
                Assert.Contains("\"ErrorNumber\":256", plain.Item2);

                var format = Get(url + "fail?kind=format");
                // A non-fault FormatException becomes a 400 whose body is the message behind an
                // Invalid parameter prefix.
                Assert.Equal(HttpStatusCode.BadRequest, format.Item1);
                Assert.Equal("\"Invalid parameter : not a number\"", format.Item2);
            }
            finally { host.Close(); }
        }

        [Fact]
        public void FaultManagementInterceptorLetsAllowedExceptionsThroughAndHidesOthers()
        {
            var container = new WindsorContainer();
            // The facility wraps resolved components in FaultManagementInterceptor; the memory
            // appender captures its log events for the checks below.
            container.AddFacility<FaultManagementFacility>();
            container.Register(Component.For<IWorker>().ImplementedBy<Worker>());
            var worker = container.Resolve<IWorker>();
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);

            Assert.Throws<ArgumentNullException>(() => worker.Run(new ArgumentNullException("x"), "pw"));
            // The disallowed exception becomes the generic ReceiverFault: its number also appears
            // as the fault subcode, and the message drops the original text.
            var fault = Assert.Throws<FaultException<ReceiverFault>>(() => worker.Run(new InvalidOperationException("secret"), "pw"));
            Assert.Equal(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER, fault.Detail.ErrorNumber);
            Assert.Equal("256", fault.Code.SubCode.Name);
            Assert.DoesNotContain("secret", fault.Message);
            var logged = log.GetEvents().Last(e => e.Level == log4net.Core.Level.Error).RenderedMessage;
            // The log keeps what the fault hides: method name, then each argument as name=value
            // inside braces, with the excluded password absent.
            Assert.StartsWith("An unexpected error occured while calling method Run {toThrow=System.InvalidOperationException: secret", logged);
            Assert.EndsWith("}", logged);
            Assert.DoesNotContain("password=", logged);
            Assert.Throws<InvalidOperationException>(() => worker.Helper(new InvalidOperationException("plain")));

            // Without an allowed type every exception of an operation becomes the generic fault.
            var strict = new WindsorContainer().AddFacility<FaultManagementFacility>()
                .Register(Component.For<IWorker>().ImplementedBy<StrictWorker>()).Resolve<IWorker>();
            Assert.Throws<FaultException<ReceiverFault>>(() => strict.Run(new ArgumentException("x"), "pw"));
        }

        [Fact]
        public void EnsureCommonFaultsRefusesAContractWithoutSenderFault()
        {
            // Opening fails because IHalfFaulted lacks a SenderFault contract, and the message
            // names what to add.
            var host = new ServiceHost(typeof(HalfFaulted), new Uri(StubServer.FreeUrl()));
            host.AddServiceEndpoint(typeof(IHalfFaulted), new BasicHttpBinding(), "");
            host.Description.Behaviors.Add(new EnsureCommonFaultsBehavior());
            var error = Assert.Throws<InvalidOperationException>(() => host.Open());
            Assert.Contains("typeof(SenderFault)", error.Message);
            // A host whose Open failed is aborted, not closed.
            host.Abort();

            // A metadata endpoint listed first is skipped, and the endpoints after it are still checked.
            host = new ServiceHost(typeof(HalfFaulted), new Uri(StubServer.FreeUrl()));
            // ServiceMetadataBehavior lets the mex endpoint open, so the check must skip it and
            // reach the faulty endpoint.
            host.Description.Behaviors.Add(new ServiceMetadataBehavior());
            host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
            host.AddServiceEndpoint(typeof(IHalfFaulted), new BasicHttpBinding(), "");
            host.Description.Behaviors.Add(new EnsureCommonFaultsBehavior());
            Assert.Throws<InvalidOperationException>(() => host.Open());
            host.Abort();
        }

        [Fact]
        public void EnsureCommonFaultsAnswersAPlainExceptionWithTheGenericReceiverFault()
        {
            string url = StubServer.FreeUrl();
            var host = new ServiceHost(typeof(Faulted), new Uri(url));
            host.AddServiceEndpoint(typeof(IFaulted), new BasicHttpBinding(), "");
            host.Description.Behaviors.Add(new EnsureCommonFaultsBehavior());
            host.Open();
            try
            {
                var client = ChannelFactory<IFaulted>.CreateChannel(new BasicHttpBinding(), new EndpointAddress(url));
                // Two calls show the channel survives the first fault and gets the same answer
                // again.
                for (int call = 0; call < 2; call++)
                {
                    var fault = Assert.Throws<FaultException<ReceiverFault>>(() => client.Work());
                    Assert.Equal(ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER, fault.Detail.ErrorNumber);
                    // The reason is the generic text, not the exception's own message.
                    Assert.Equal(ReceiverFault.ERR_COMMON_UNEXPECTED_STR, fault.Reason.ToString());
                }
            }
            finally { host.Abort(); }
        }

        [Fact]
        public void CastleBehaviorServesTheContainersInstance()
        {
            // The container is not kept, so the test relies on the facility making the registered
            // instance reachable to the behavior on its own.
            new WindsorContainer().AddFacility<WCFCastleContainerFacility>()
                .Register(Component.For<IGreeter>().Instance(new CastleGreeter("from castle")));
            string url;
            var host = Host(typeof(CastleGreeter), typeof(IGreeter), null, out url);
            try { Assert.Contains("from castle", Get(url + "greet").Item2); }
            finally { host.Close(); }
        }

        [Fact]
        public void UnityBehaviorServesTheContainersInstance()
        {
            var container = new UnityContainer();
            container.AddExtension(new Valdemex.Common.WCF.ServiceBehaviors.WCFUnityBehavior.WCFUnityContainerExtension());
            container.RegisterInstance(new UnityGreeter("from unity"));
            string url;
            var host = Host(typeof(UnityGreeter), typeof(IGreeter), null, out url);
            try { Assert.Contains("from unity", Get(url + "greet").Item2); }
            finally { host.Close(); }
        }

        /// <summary>
        /// Exposes the protected factory method so the test can build the binding element.
        /// </summary>
        private class TransportElementProbe : SSLPassthroughTransportElement
        {
            public BindingElement Create() { return CreateBindingElement(); }
        }

        [Fact]
        public void SslPassthroughReportsFullSecurityOverPlainHttp()
        {
            var element = (SSLPassthroughTransportBindingElement)new TransportElementProbe().Create();
            // GetProperty needs a binding context, so one is made around a custom binding holding
            // the element.
            var context = new BindingContext(new CustomBinding(element), new BindingParameterCollection());
            var capabilities = element.GetProperty<ISecurityCapabilities>(context);
            // The element claims encrypt-and-sign protection and client authentication, without
            // Windows identity, while its scheme stays http.
            Assert.Equal(System.Net.Security.ProtectionLevel.EncryptAndSign, capabilities.SupportedRequestProtectionLevel);
            Assert.True(capabilities.SupportsClientAuthentication);
            Assert.False(capabilities.SupportsClientWindowsIdentity);
            Assert.Equal("http", element.Scheme);
            Assert.Equal("true", element.GetTransportTokenAssertion().GetAttribute("RequireClientCertificate"));

            element.MaxReceivedMessageSize = 12345;
            // WCF copies binding elements when it builds channels, so the clone must carry
            // settings such as MaxReceivedMessageSize.
            var clone = (SSLPassthroughTransportBindingElement)element.Clone();
            Assert.Equal(12345, clone.MaxReceivedMessageSize);
        }
    }
}
