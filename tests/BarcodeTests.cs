using ControllerLib.Business.Component;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 扫码防呆：测试扮演扫码枪模块（RemoteIP:RemotePort 上的 TCP 服务）和 PLC
    /// </summary>
    public class BarcodeTests
    {
        [Fact]
        public void AScannedBarcodeIsCheckedBookedToTheOpenBucketAndTheBucketIsResetAfterTheTimers()
        {
            ProcessMachine m = Controller.Machine;
            TcpListener scanner = new TcpListener(IPAddress.Parse(Controller.Config["RemoteIP"]), int.Parse(Controller.Config["RemotePort"]));
            scanner.Start();
            try
            {
                // Wait returns false if the controller never dials in within the bound, and the
                // assertion then fails before AcceptTcpClient could block.
                Assert.True(Support.Wait(() => scanner.Pending(), 15));
                using (TcpClient module = scanner.AcceptTcpClient())
                {
                    // The bucket number and OK flag are cleared before each scan, so the next Wait
                    // can only be satisfied by the controller's answer to this scan. Without the
                    // clear, the value left by an earlier scan would match. Each barcode is sent
                    // terminated by a carriage return.
                    Action<string> scan = barcode =>
                    {
                        Plc.Set(Plc.Machine, "Scan.BucketNo", 0);
                        Plc.Set(Plc.Machine, "Scan.BarcodeScanningOK", 0);
                        byte[] data = Encoding.ASCII.GetBytes(barcode + "\r");
                        module.GetStream().Write(data, 0, data.Length);
                    };
                    // Unbooking the barcode and setting bucket B101 to 500 makes the run
                    // repeatable. With this start, the booking below raises the stock to 525, an
                    // increase of 25.
                    Support.Execute("update t_MFG_MaterialBarcode set BookTime = null, BucketNo = null where Barcode = @s0", "@s0", "BC-M001-0001");
                    Support.Execute("update t_MFG_Bucket set Qty = 500 where BucketNo = @s0", "@s0", "B101");

                    // 没有打开的桶盖：告诉 PLC 物料所在的桶，2 秒后复位扫码完成、8 秒后复位桶号
                    scan("BC-M001-0001");
                    Assert.True(Plc.Wait(Plc.Machine, "Scan.BucketNo", 1));
                    Assert.Equal("1", Plc.Get(Plc.Machine, "Scan.BarcodeScanningOK"));
                    // The bounds of 4 and 10 wait past the 2- and 8-second resets described above.
                    Assert.True(Plc.Wait(Plc.Machine, "Scan.BarcodeScanningOK", 0, 4));
                    Assert.True(Plc.Wait(Plc.Machine, "Scan.BucketNo", 0, 10));

                    // 打开 1 号桶盖后扫码：条码入桶，库存增加
                    Plc.Set(Plc.Machine, "Bucket.101", true);
                    // Waiting for BucketLock makes sure the machine has seen the open lid before
                    // scanning, so the scan is booked into the bucket rather than only answered
                    // with its number.
                    Assert.True(Support.Wait(() => m.TanksRealTime.TankNotify_N101.BucketLock));
                    scan("BC-M001-0001");
                    Assert.True(Plc.Wait(Plc.Machine, "Scan.BucketNo", 1));
                    // op1 must equal the user name set when Controller.Machine was first built.
                    Assert.True(Support.Wait(() => Support.Scalar("select BucketNo from t_MFG_MaterialBarcode where Barcode = @s0 and op1 = @s1", "@s0", "BC-M001-0001", "@s1", "LanteBex") as string == "B101"));
                    Assert.True(Support.Wait(() => m.TanksRealTime.TankNotify_N101.BucketStock == "525"));
                    Plc.Set(Plc.Machine, "Bucket.101", false);

                    // 重复的、未知的、过期的条码：PLC 得到错误号
                    Assert.True(Support.Wait(() => !m.TanksRealTime.TankNotify_N101.BucketLock));
                    // After the booking above, the same barcode is a repeat and must give 93,
                    // while an unknown barcode must give 91. In both cases BarcodeScanningOK stays
                    // at the 0 written by scan.
                    foreach (var wrong in new[] { Tuple.Create("BC-M001-0001", 93), Tuple.Create("BC-UNKNOWN", 91) })
                    {
                        scan(wrong.Item1);
                        Assert.True(Plc.Wait(Plc.Machine, "Scan.BucketNo", wrong.Item2));
                        Assert.Equal("0", Plc.Get(Plc.Machine, "Scan.BarcodeScanningOK"));
                    }
                }
            }
            finally
            {
                // Stopping in finally frees the port for the next run even when an assertion
                // fails.
                scanner.Stop();
            }
        }
    }
}
