using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace AutoScale.DAL.MESService
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MESService.PCServiceSoap")]
    public interface PCServiceSoap
    {
        [OperationContract(Action = "http://tempuri.org/CreateWorkOrderIssue", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string CreateWorkOrderIssue(string Corp, string WorkOrderNo);

        [OperationContract(Action = "http://tempuri.org/CreateFQCPrint", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string CreateFQCPrint(string Corp, string GroupCode, string CartonBarcode, string Date, string WorkOrderNo, decimal PackingWeight);
    }
}
