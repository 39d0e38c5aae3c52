/*
 * Declares WCF contracts reached by HTTP GET: the dynamic-IP service's registration, query and
 * help operations, the record type its queries return, and an addition service. WebGet URI
 * templates map request paths and query strings onto the operations' parameters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace DynamicIPInterface
{
    /// <summary>
    /// Only members marked DataMember are serialized, so a new property needs the attribute to
    /// reach callers.
    /// </summary>
    [DataContract]
    public class ClientIpModel
    {
        /// <summary>
        /// 客户端随机生成的唯一标识编码
        /// </summary>
        [DataMember]
        public string ClientNo { get; set; }

        /// <summary>
        /// 客户端的外网IP
        /// </summary>
        [DataMember]
        public string IP { get; set; }

        [DataMember]
        public System.DateTime AddTime { get; set; }

        [DataMember]
        public int RecId { get; set; }

        [DataMember]
        public System.DateTime UpdateTime { get; set; }

        [DataMember]
        public string Domain { get; set; }
    }

    /// <summary>
    /// Template variables in braces bind by name to method parameters, so renaming a parameter also
    /// requires editing its template.
    /// </summary>
    [ServiceContract]
    public interface IDynamicIpService
    {
        /// <summary>
        /// 动态IP注册
        /// </summary>
        /// <param name="clientNo">动态IP的客户端编号</param>
        [OperationContract]
        [WebGet(UriTemplate = "RegIp/{clientNo}")]
        string RegIp(string clientNo);

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="clientNo">IP标识动态变化的客户段编號，為空時不作查詢條件</param>
        /// <param name="top">需要查询的记录条数</param>
        /// <param name="btime">查询开始时间，为空时不作查询条件</param>
        /// <param name="etime">查询结束时间，为空时不作查询条件</param>
        /// <returns>符合查询条件的记录</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Query?clientNo={clientNo}&top={top}&btime={btime}&etime={etime}")]
        List<ClientIpModel> Query(string clientNo, int top, string btime, string etime);

        /// <summary>
        /// The "/" template binds this operation to the service base address.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/")]
        string Help();
    }

    /// <summary>
    /// 加法运算
    /// </summary>
    [ServiceContract]
    public interface IMyMath
    {
        /// <summary>
        /// With no UriTemplate, WebGet uses the operation name as the path and reads a and b from
        /// query-string parameters of the same names.
        /// </summary>
        [OperationContract]
        [WebGet]
        int Add(int a, int b);
    }
}
