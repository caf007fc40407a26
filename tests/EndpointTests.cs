using System;
using System.Web.Services;
using System.Web.Services.Description;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    /// <summary>
    /// A TestServer too: under Mono, describing a web service swaps in the web configuration, so the
    /// test configuration must have been read (TestServer's static constructor) before it runs.
    /// </summary>
    public class EndpointTests : TestServer
    {
        [Fact]
        public void EveryWebServiceDescribesItself()
        {
            int count = 0;
            foreach (Type type in typeof(BaseAPI).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(WebService)))
                {
                    ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
                    reflector.Reflect(type, "http://localhost/" + type.Name + ".asmx");
                    Assert.NotEmpty(reflector.ServiceDescriptions[0].Messages);
                    count++;
                }
            }
            Assert.Equal(26, count);
        }
    }
}
