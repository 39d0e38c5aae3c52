/*
 * Runs a web service that records the caller's IP address for each client number in an in-memory,
 * process-wide store and lets callers query those records. RegIp reads the sender's address from
 * the incoming message and hands a new record to ClientIpDB.Save. Save either refreshes the
 * existing entry with the same ClientNo or gives the record a fresh RecId and enqueues it. Query
 * turns optional time strings into bounds and filters the shared queue. The queue stays bounded by
 * discarding its oldest entries once it grows past a limit.
 */
using DynamicIPInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;

namespace DynamicIP.Server
{
    class Program
    {
        static void Main(string[] args)
        {
            // The service keeps serving until Console.Read returns, after which the using block
            // disposes and closes the host.
            using (WebServiceHost host = new WebServiceHost(typeof(ServiceImp)))
            {
                host.Open();
                Console.WriteLine("服务器启动");
                Console.Read();
            }          
        }
    }


    public class ServiceImp : IDynamicIpService, IMyMath
    {
        public string RegIp(string clientNo)
        {
            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpointProperty =
                        properties[RemoteEndpointMessageProperty.Name]
                            as RemoteEndpointMessageProperty;
            // This is the address as the transport sees it, so clients behind the same proxy or
            // NAT report the same IP.
            string ip = endpointProperty.Address;
            // RecId -1 means no id yet; Save assigns a real id only when no entry with this
            // ClientNo exists.
            ClientIpModel model = new ClientIpModel() { AddTime = DateTime.Now, ClientNo = clientNo, IP = ip, RecId = -1, UpdateTime = DateTime.Now };
            ClientIpDB.Instance.Save(model);
            Console.WriteLine(string.Format("ClientNo:{0},IP:{1}", clientNo, ip));
            return DateTime.Now + "-->" + ip;
        }

        public List<ClientIpModel> Query(string clientNo, int top, string inbTime, string ineTime)
        {
            DateTime dt1;
            DateTime? btime = null;
            DateTime? etime = null;

            if (DateTime.TryParse(inbTime, out dt1))
            {
                btime = dt1;
            }
            if (DateTime.TryParse(ineTime, out dt1))
            {
                etime = dt1;
            }

            // A zero or negative limit becomes 100, and a time string that fails to parse leaves
            // its bound null so that filter is skipped.
            if (top <= 0)
                top = 100;
            return ClientIpDB.Instance.Query(clientNo, top, btime, etime);
        }

        public string Help()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("格式:/Query?clientNo={clientNo}&top={top}&btime={btime}&etime={etime}");
            return sb.ToString();
        }


        public int Add(int a, int b)
        {
            return a + b;
        }
    }

    public class ClientIpDB
    {
        private static Lazy<ClientIpDB> _LazyClientIpDB = new Lazy<ClientIpDB>(() => new ClientIpDB(), true);
        /// <summary>
        /// This is the shared id counter, and each increment is atomic, so the first new record
        /// gets 1.
        /// </summary>
        private static volatile int MaxRecId = 0;
        private static int MaxElmCount = 11000;
        private static int MoveCount = 1000;

        private ConcurrentQueue<ClientIpModel> _Queue = new ConcurrentQueue<ClientIpModel>();

        private ClientIpDB()
        { }

        public static ClientIpDB Instance
        {
            get { return _LazyClientIpDB.Value; }
        }
        public int GetMaxId()
        {
            return Interlocked.Increment(ref MaxRecId);
        }

        public string GetDomainBy(string clientNo)
        {
            return "www.company.example";
        }

        public void Save(ClientIpModel model)
        {
            // The lock makes find-then-insert one step, so two concurrent registrations with the
            // same ClientNo cannot both be added as new entries.
            lock (this._Queue)
            {
                var target = Update(model);
                if (target == null)
                {
                    model.RecId = GetMaxId();
                    this.Add(model);
                }
            }
        }

        public ClientIpModel Update(ClientIpModel model)
        {
            // The match is changed in place on the object held in the queue, so its RecId and
            // AddTime are kept.
            var target = (from ent in this._Queue where ent.ClientNo == model.ClientNo select ent).FirstOrDefault();
            if (target != null)
            {
                target.IP = model.IP;
                target.UpdateTime = DateTime.Now;
                target.Domain = model.Domain;
            }
            return target;
        }

        public void Add(ClientIpModel model)
        {
            this._Queue.Enqueue(model);
            // For example, the 11001st entry pushes Count past 11000, so the 1000 oldest are
            // dequeued, leaving 10001.
            if(this._Queue.Count> MaxElmCount)
            {
                for(int i=0;i< MoveCount;i++)
                {
                    this._Queue.TryDequeue(out _);
                }
            }
        }

        public List<ClientIpModel> Query(string clientNo, int top, DateTime? btime, DateTime? etime)
        {
            // The filters run only at ToList, the time bounds test UpdateTime rather than AddTime,
            // and Take keeps queue order, oldest first.
            IQueryable<ClientIpModel> query = this._Queue.AsQueryable();

            if (!string.IsNullOrWhiteSpace(clientNo))
            {
                query = (from ent in query where ent.ClientNo == clientNo select ent).AsQueryable();
            }

            if (btime.HasValue)
            {
                query = (from ent in query where ent.UpdateTime >= btime select ent).AsQueryable();
            }

            if (etime.HasValue)
            {
                query = (from ent in query where ent.UpdateTime <= etime select ent).AsQueryable();
            }

            return query.Take(top).ToList();
        }

    }
}
