/*
 * Hosts DynamicIpServiceImp in a WebServiceHost until console input arrives; leaving the using
 * block then disposes and closes the host.
 */
using DynamicIPInterface;
using System;
using System.ServiceModel.Web;
using System.ServiceModel;

namespace DynamicIPServer
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(typeof(DynamicIpServiceImp).FullName);

            using (WebServiceHost host = new WebServiceHost(typeof(DynamicIpServiceImp)))
            {
                host.Open();
                Console.WriteLine("服务器启动");
                Console.Read();
            }
        }
    }
}
