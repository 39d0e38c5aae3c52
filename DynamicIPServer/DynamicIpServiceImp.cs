/*
 * Implements the service operations published by the host. RegIp reads the caller's remote address
 * from the current WCF operation context and saves it under the given client number in the shared
 * ClientIpDB. Query turns its text arguments into optional time bounds and a default row limit
 * before querying the same store.
 */
using DynamicIPInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace DynamicIPServer
{
    public class DynamicIpServiceImp : DynamicIPInterface.IDynamicIpService
    {
        public string RegIp(string clientNo)
        {
            //引用System.ServiceModel命名空间
            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
            //获取来源网络节点
            RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            string ip = endpoint.Address;//获取连入网络的Ip
             
            // RecId -1 is replaced by Save only when the client number is new; an existing entry
            // keeps its own RecId and AddTime.
            ClientIpModel model = new ClientIpModel() { 
                 AddTime=DateTime.Now,
                 ClientNo=clientNo,
                 IP=ip,
                 RecId=-1,
                 UpdateTime=DateTime.Now
            };

            ClientIpDB.Instance.Save(model);

           Console.WriteLine(string.Format("ClientNo:{0},IP:{1}",clientNo,ip));
            return DateTime.Now+"-->"+ ip;
        }

        public List<ClientIpModel> Query(string clientNo, int top, string inbTime, string ineTime)
        {
            DateTime tmpBtime;
            DateTime tmpEtime;
            DateTime? btime = null;
            DateTime? etime = null;
            // An empty or unparsable string leaves the bound null, so that side of the range is
            // not filtered.
            if (DateTime.TryParse(inbTime,out tmpBtime))
            {
                btime = tmpBtime;
            }
            if (DateTime.TryParse(ineTime, out tmpEtime))
            {
                etime = tmpEtime;
            }

            // A zero or negative top becomes 100, so top=0 returns at most 100 rows.
            if (top <= 0)
                top = 100;

            return ClientIpDB.Instance.Query(clientNo, top,btime,etime);
        }
        public string Help()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("格式:/Query?clientNo={clientNo}&top={top}&btime={btime}&etime={etime}");
            return sb.ToString();
        }
    }
}
