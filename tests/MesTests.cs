/*
 * Calls the MES service contract over a plain BasicHttpBinding channel at the address taken from
 * the example's config file, and checks that each reply repeats the values sent.
 */
using AutoScale.DAL.MESService;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MES 服务契约 PCServiceSoap：按示例配置的端点调用 MES 替身（测试命令启动）
    /// </summary>
    public class MesTests
    {
        [Fact]
        public void EachMesAnswerCarriesWhatWasSent()
        {
            // Single needs exactly one endpoint element in the config file.
            XElement endpoint = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MesExample.exe.config")).Descendants("endpoint").Single();
            ChannelFactory<PCServiceSoap> factory = new ChannelFactory<PCServiceSoap>(new BasicHttpBinding(), (string)endpoint.Attribute("address"));
            PCServiceSoap mes = factory.CreateChannel();
            Assert.Equal("OK: work order WO0001 of C01 issued", mes.CreateWorkOrderIssue("C01", "WO0001"));
            Assert.Equal("OK: carton CTN-0001 of work order WO0001 (C01/G1, 2026-12-14) packed at 25.5", mes.CreateFQCPrint("C01", "G1", "CTN-0001", "2026-12-14", "WO0001", 25.5m));
            // The factory is closed after both calls.
            factory.Close();
        }
    }
}
