// Stand-in for the EMS web server, which can't be had here: serves verifyLogin.json, createProduct.json,
// searchProducts.json and closeSession.json over HttpListener, keeping products and sessions in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace EMSWrapperProject.Stubs
{
    public class EMSServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
        private readonly String basePath;
        private readonly String userName;
        private readonly String password;
        private readonly HashSet<String> sessions = new HashSet<String>();
        private readonly List<Dictionary<string, object>> products = new List<Dictionary<string, object>>();

        public static void Main(String[] args)
        {
            String prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/ems/";
            new EMSServer(prefix, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "admin").Start();
            Console.WriteLine("EMS stand-in serving on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public EMSServer(String prefix, String userName, String password)
        {
            this.listener.Prefixes.Add(prefix);
            this.basePath = new Uri(prefix).AbsolutePath;
            this.userName = userName;
            this.password = password;
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                String body = new StreamReader(context.Request.InputStream).ReadToEnd();
                String service = context.Request.Url.AbsolutePath.Substring(this.basePath.Length);
                Dictionary<string, object> reply = this.answer(service, context.Request.QueryString["sessionId"], body);
                if (reply == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(this.jsSerializer.Serialize(reply));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        /// <returns>The reply to a service, or null for a path that isn't served</returns>
        private Dictionary<string, object> answer(String service, String sessionId, String body)
        {
            Object request = body.Length == 0 ? null : this.jsSerializer.DeserializeObject(body);
            if (service == "verifyLogin.json")
            {
                if (!this.userName.Equals(find(request, "userName")) || !this.password.Equals(find(request, "password")))
                {
                    return fail("401", "Invalid user name or password");
                }
                String newSessionId = Guid.NewGuid().ToString("N");
                this.sessions.Add(newSessionId);
                return ok("sessionId", newSessionId);
            }
            if (service != "createProduct.json" && service != "searchProducts.json" && service != "closeSession.json")
            {
                return null;
            }
            if (sessionId == null || !this.sessions.Contains(sessionId))
            {
                return fail("403", "Invalid or closed session");
            }
            String productName = Convert.ToString(find(request, "productName"));
            if (service == "createProduct.json")
            {
                if (productName.Length == 0)
                {
                    return fail("400", "productName is required");
                }
                Dictionary<string, object> product = new Dictionary<string, object>();
                product["productId"] = this.products.Count + 1;
                product["productName"] = productName;
                product["productVersion"] = Convert.ToString(find(request, "productVersion"));
                this.products.Add(product);
                return ok("productId", product["productId"]);
            }
            if (service == "searchProducts.json")
            {
                Dictionary<string, object> listResponse = new Dictionary<string, object>();
                listResponse["product"] = this.products.Where(p => ((String)p["productName"]).Contains(productName)).ToList();
                return ok("listResponse", listResponse);
            }
            this.sessions.Remove(sessionId);
            return ok(null, null);
        }

        /// <summary>
        /// Finds a key wherever it stands in a deserialized body: at the top, or inside a nested object or array.
        /// </summary>
        private static Object find(Object node, String key)
        {
            IDictionary<string, object> dictionary = node as IDictionary<string, object>;
            if (dictionary != null)
            {
                if (dictionary.ContainsKey(key))
                {
                    return dictionary[key];
                }
                node = dictionary.Values;
            }
            if (node is ICollection)
            {
                foreach (Object child in (ICollection)node)
                {
                    Object found = find(child, key);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static Dictionary<string, object> ok(String key, Object value)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["stat"] = "ok";
            if (key != null)
            {
                reply[key] = value;
            }
            return reply;
        }

        private static Dictionary<string, object> fail(String code, String desc)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["stat"] = "fail";
            reply["code"] = code;
            reply["desc"] = desc;
            return reply;
        }
    }
}
