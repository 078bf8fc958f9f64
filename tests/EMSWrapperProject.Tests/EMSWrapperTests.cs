/*
 * Tests EMSWrapper against an in-process EMSServer, which xUnit starts fresh for each test on a
 * free loopback port and which Dispose stops. The round helper runs the same create, search and
 * close sequence for the four reply types. Each type supplies its own product builder and its own
 * reader that pulls product names out of a search reply. Further tests check that server failures
 * and an unsupported type argument come out as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using System.Xml;
using EMSWrapperProject.Stubs;
using Xunit;

namespace EMSWrapperProject.Tests
{
    public class EMSWrapperTests : IDisposable
    {
        private readonly EMSServer server;
        private readonly String url;

        public EMSWrapperTests()
        {
            // Binding port 0 makes the system pick a free port, which is read back from
            // LocalEndpoint. The probe is then stopped so the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Int32 port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The trailing slash matters because the wrapper appends service names straight onto
            // this address, and the server strips this prefix's path to find the service.
            this.url = "http://127.0.0.1:" + port + "/ems/";
            this.server = new EMSServer(this.url, "admin", "secret");
            this.server.Start();
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        [Fact]
        public void DictionaryRound()
        {
            // The Dictionary reply is read directly, because the server puts a list of product
            // dictionaries under listResponse.product.
            this.round(name => new Dictionary<string, object> { { "productName", name }, { "productVersion", "1.0" } }, productNames);
        }

        [Fact]
        public void StringRound()
        {
            // String replies are JSON text, so they are deserialized into a dictionary and then
            // read with the same productNames helper.
            this.round(name => "{\"productName\":\"" + name + "\",\"productVersion\":\"1.0\"}",
                reply => productNames(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(reply)));
        }

        [Fact]
        public void DataSetRound()
        {
            // The product is one row in a table named product, and the test expects the search
            // reply to come back with a product table as well.
            this.round(name =>
            {
                DataSet product = new DataSet();
                DataTable table = product.Tables.Add("product");
                table.Columns.Add("productName");
                table.Columns.Add("productVersion");
                table.Rows.Add(name, "1.0");
                return product;
            }, reply => reply.Tables["product"].Rows.Cast<DataRow>().Select(row => row["productName"].ToString()).ToList());
        }

        [Fact]
        public void XmlDocumentRound()
        {
            // GetElementsByTagName matches productName elements at any depth, so the check doesn't
            // depend on how the converted reply nests the product list.
            this.round(name =>
            {
                XmlDocument product = new XmlDocument();
                product.LoadXml("<product><productName>" + name + "</productName><productVersion>1.0</productVersion></product>");
                return product;
            }, reply => reply.GetElementsByTagName("productName").Cast<XmlNode>().Select(node => node.InnerText).ToList());
        }

        [Fact]
        public void ServerErrorsThrowEMSException()
        {
            // The server answers verifyLogin with fail and code 401, and the constructor throws
            // because it logs in.
            EMSException wrongPassword = Assert.Throws<EMSException>(() => new EMSWrapper<String>(this.url, "admin", "wrong"));
            Assert.Equal("401", wrongPassword.errorCode);
            Assert.Equal("Invalid user name or password", wrongPassword.errorDesc);

            EMSWrapper<String> wrapper = new EMSWrapper<String>(this.url, "admin", "secret");
            EMSException emptyName = Assert.Throws<EMSException>(() => wrapper.createProduct("{\"productName\":\"\"}"));
            Assert.Equal("400", emptyName.errorCode);
            Assert.Equal("productName is required", emptyName.errorDesc);

            // The server finds no service under unknown/ and answers 404. Its status text NotFound
            // has no comma, so the expected code is 999, as EMSUtilTests shows.
            EMSException notServed = Assert.Throws<EMSException>(() => new EMSWrapper<String>(this.url + "unknown/", "admin", "secret"));
            Assert.Equal("999", notServed.errorCode);
        }

        [Fact]
        public void InvalidTypeThrows()
        {
            // The type check runs in the constructor before the login, so no request is sent.
            Exception invalid = Assert.Throws<Exception>(() => new EMSWrapper<Int32>(this.url, "admin", "secret"));
            Assert.StartsWith("Invalid type for Class EMSWrapper", invalid.Message);
        }

        private void round<T>(Func<String, T> product, Func<T, List<String>> productNames)
        {
            // Creating Alpha before Beta fixes the order of the empty search, since the server
            // keeps products in insertion order.
            EMSWrapper<T> wrapper = new EMSWrapper<T>(this.url, "admin", "secret");
            wrapper.createProduct(product("Alpha"));
            wrapper.createProduct(product("Beta"));
            // The server filters with Contains, so "lph" matches only Alpha, and the empty string
            // matches every product.
            Assert.Equal(new List<String> { "Alpha" }, productNames(wrapper.searchProducts("lph")));
            Assert.Equal(new List<String> { "Alpha", "Beta" }, productNames(wrapper.searchProducts("")));
            wrapper.closeSession();
            // closeSession drops the id on the server, but the wrapper still sends it, so the
            // server answers fail with 403 and the call throws.
            Assert.Throws<EMSException>(() => wrapper.searchProducts(""));
        }

        private static List<String> productNames(Dictionary<string, object> reply)
        {
            // A missing listResponse or product key throws KeyNotFoundException, so the test fails
            // instead of getting an empty list.
            IEnumerable products = (IEnumerable)((Dictionary<string, object>)reply["listResponse"])["product"];
            return products.Cast<Dictionary<string, object>>().Select(product => product["productName"].ToString()).ToList();
        }
    }
}
