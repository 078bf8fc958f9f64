/*
 * Drives an EMS server through EMSWrapper<String>, so each request and reply is raw JSON text. It
 * logs in with the command-line address and credentials, creates two products, searches by name
 * fragment and for all products, shows the error for an empty name, then closes the session.
 */
using System;
using EMSWrapperProject;

namespace Example
{
    class Program
    {
        static void Main(String[] args)
        {
            String url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/ems/";
            String userName = args.Length > 1 ? args[1] : "admin";
            String password = args.Length > 2 ? args[2] : "admin";

            // The constructor already logs in, so a wrong address or password fails here.
            EMSWrapper<String> wrapper = new EMSWrapper<String>(url, userName, password);
            Console.WriteLine("createProduct: " + wrapper.createProduct("{\"productName\":\"Office Suite\",\"productVersion\":\"1.0\"}"));
            Console.WriteLine("createProduct: " + wrapper.createProduct("{\"productName\":\"Photo Editor\",\"productVersion\":\"2.1\"}"));
            Console.WriteLine("searchProducts Office: " + wrapper.searchProducts("Office"));
            Console.WriteLine("searchProducts all: " + wrapper.searchProducts(""));
            try
            {
                wrapper.createProduct("{\"productName\":\"\",\"productVersion\":\"1.0\"}");
            }
            catch (EMSException ex)
            {
                Console.WriteLine("createProduct without a name failed: " + ex.errorCode + " " + ex.errorDesc);
            }
            Console.WriteLine("closeSession: " + wrapper.closeSession());
        }
    }
}
