/*
 * Keeps one in-memory record per client number in a single shared instance, which is created
 * lazily and thread-safely. Save locks the queue and calls Update to overwrite the IP, domain and
 * update time of the first entry with the same client number. Only when no such entry exists does
 * it assign a new RecId and append through Add. Add trims the oldest entries once the queue grows
 * past its limit, and Query filters the same queue by client number and update-time range.
 */
using DynamicIPInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DynamicIPServer
{
    /// <summary>
    /// 模拟存储数据库
    /// </summary>
    public class ClientIpDB
    {
        private static Lazy<ClientIpDB> _LazyClientIpDB = new Lazy<ClientIpDB>(() => new ClientIpDB(), true);
        public static ClientIpDB Instance { get { return _LazyClientIpDB.Value; } }
        private ConcurrentQueue<ClientIpModel> _Queue = new ConcurrentQueue<ClientIpModel>();

        /// <summary>
        /// Shared counter behind GetMaxId; Interlocked.Increment makes the first id 1 and keeps ids
        /// distinct across threads.
        /// </summary>
        private static volatile int MaxRecId = 0;

        private ClientIpDB() { }
      

        private static  int MaxElmCount = 11000; //最大存储行数
        private static int MoveCount = 1000;  //开始清理删除队列行数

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
            lock (_Queue)
            {
                var target=Update(model);
                if (target == null)
                {
                    model.RecId = GetMaxId();
                    Add(model);
                }
            }
        }
        public ClientIpModel Update(ClientIpModel model)
        {            
            var oldModel = (from ent in _Queue where ent.ClientNo == model.ClientNo select ent).FirstOrDefault();
            if (oldModel != null)
            {
                oldModel.IP = model.IP;
                oldModel.UpdateTime = DateTime.Now;
                oldModel.Domain = model.Domain;
            }
            return oldModel;
        }

        public void Add(ClientIpModel model)
        {
            _Queue.Enqueue(model);

            // When the 11001st entry is added, the 1000 oldest are dequeued, leaving 10001.
            if (_Queue.Count > MaxElmCount)
            {
                for (int i = 0; i < MoveCount; i++)
                {
                    _Queue.TryDequeue(out _);
                }
            }
        }

        public List<ClientIpModel> Query(string clientNo, int top, DateTime? btime, DateTime? etime)
        {
            var list = _Queue.AsQueryable();
            if (!string.IsNullOrWhiteSpace(clientNo))
            {
                list = list.Where(ent => ent.ClientNo == clientNo);
            }
            if (btime.HasValue)
                list = list.Where(ent => ent.UpdateTime >= btime);

            if (etime.HasValue)
                list = list.Where(ent => ent.UpdateTime <= etime);

            // Results come in queue order, oldest first, capped at top; a null or blank clientNo
            // matches every client.
            return list.Take(top).ToList();
        }
    }
}
