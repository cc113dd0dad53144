/*
 * Opens a WCF channel from the client endpoint configuration named MESService.PCServiceSoap, calls
 * two MES operations with fixed sample arguments, prints each result to the console, and then
 * closes the factory.
 */
using AutoScale.DAL.MESService;
using System;
using System.ServiceModel;

namespace MesExample
{
    /// <summary>
    /// 调用 MES 服务的两个操作（端点配置 MESService.PCServiceSoap）
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ChannelFactory<PCServiceSoap> factory = new ChannelFactory<PCServiceSoap>("MESService.PCServiceSoap");
            PCServiceSoap mes = factory.CreateChannel();
            Console.WriteLine(mes.CreateWorkOrderIssue("C01", "WO0001"));
            Console.WriteLine(mes.CreateFQCPrint("C01", "G1", "CTN-0001", "2026-12-14", "WO0001", 25.5m));
            // Closing the factory also closes the channel it created, so the channel must not be
            // used after this line.
            factory.Close();
        }
    }
}
