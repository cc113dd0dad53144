/*
 * Each test drives the controller through public calls and plays the PLC through Plc. It then
 * checks the results both in the machine's models and in the database read through Support.Scalar.
 * All but the last test use the shared Controller.Machine, so they share its state and the
 * database. Order-based tests use their own order numbers, and NewOrder or Produce sets up the
 * rows each needs. The last test builds a separate ProcessMachine so the shared one is left
 * untouched.
 */
using ControllerLib.Business.Component;
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 控制器：与启动程序一样创建，PLC 由测试通过 PLC 替身扮演
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// Returns the boxed value, so callers compare it with 2.Equals or Assert.Equal(2, ...).
        /// </summary>
        private static object State(string workOrderNo)
        {
            return Support.Scalar("select OrderState from t_MFG_WorkOrder where WorkOrderNo = @no", "@no", workOrderNo);
        }

        [Fact]
        public void TheStationComesUpWhenThePlcConnects()
        {
            ProcessMachine m = Controller.Machine;
            Assert.True(Support.Wait(() => m.BucketStockModels.Count == 4));
            Assert.Equal("M001", m.BucketStockModels.Single(b => b.BucketNo == "B101").MaterialNo);
            Assert.Equal("1号密炼机", MachineAttribute.AppConfigList.Single(c => c.ConfigItem == "MachineName").ConfigValue);
            Plc.Set(Plc.Machine, "State.Remote", true);
            Assert.True(Support.Wait(() => m.SystemState.Remote));
            Plc.Set(Plc.Machine, "State.Remote", false);
            Assert.True(Support.Wait(() => !m.SystemState.Remote));
            // 过程数据库（半年一个）
            string name = "AMMWS" + (DateTime.Now.Month == 12 ? DateTime.Now.Year + 1 + "0101" : DateTime.Now.Month < 7 ? DateTime.Now.Year + "0101" : DateTime.Now.Year + "0701");
            Assert.True(Support.Wait(() =>
            {
                try
                {
                    // The connection string is formatted with DBIP and 15, and its database is
                    // switched from AutoScale to that name. Open throws SqlException until the
                    // database exists, and that exception becomes false so Wait tries again.
                    using (SqlConnection conn = new SqlConnection(string.Format(Support.Config["connstring"], Support.Config["DBIP"], 15).Replace("AutoScale", name))) conn.Open();
                    return true;
                }
                catch (SqlException) { return false; }
            }));
        }

        [Fact]
        public void SystemStartLoadsTheOrdersAndPcRunningStartsWeighing()
        {
            ProcessMachine m = Controller.Machine;
            Controller.NewOrder("WO-START", 2);
            Controller.Reset(m);
            // PC.Ready and Running are set false first, so the waits below can only pass on values
            // written after SystemStart.
            Plc.Set(Plc.Machine, "PC.Ready", false);
            Plc.Set(Plc.Machine, "State.Running", false);
            m.SystemStart();
            Assert.True(Plc.Wait(Plc.Machine, "PC.Ready", true));
            Assert.True(Support.Wait(() => !m.SystemState.Loading));
            Assert.True(Support.Wait(() => m.ScheduleModels.Any(o => o.WorkOrderNo == "WO-START" && o.Batch == 2)));

            Plc.Set(Plc.Machine, "State.Running", true);
            // The sample formula weighs on scales 1 and 2 only, so scale 3's MeasurementStart must
            // stay "0".
            Assert.True(Plc.Wait(1, "MeasurementStart", 1));
            Assert.True(Plc.Wait(2, "MeasurementStart", 1));
            Assert.Equal("0", Plc.Get(3, "MeasurementStart"));
            Assert.True(Support.Wait(() => 2.Equals(State("WO-START"))));
            Assert.Equal("WO-START", m.CurrentWorkOrder.WorkOrderNo);
            Assert.Equal(new[] { "M001", "M002", "M003", "M004" }, m.CurrentWorkOrder.FormulaDetailModels.Select(f => f.MaterialNo).OrderBy(n => n));
        }
    
        [Fact]
        public void RestartResetsThePlcAndPutsTheRunningOrderBackToWaiting()
        {
            ProcessMachine m = Controller.Produce("WO-RESET", 2);
            Assert.Equal(2, State("WO-RESET"));
            // PC.Reset is raised beforehand, so seeing it false proves that Restart clears it.
            Plc.Set(Plc.Machine, "PC.Reset", true);
            m.Restart(false);
            Assert.True(Plc.Wait(Plc.Machine, "PC.Reset", false));
            Assert.True(Plc.Wait(Plc.Machine, "Restart.Request", true));
            // Loading is asserted right after Restart returns, before the PLC answers the
            // handshake. The running order must already be back to state 1.
            Assert.True(m.SystemState.Loading);
            Assert.True(Support.Wait(() => 1.Equals(State("WO-RESET"))));
            Plc.Set(Plc.Machine, "Restart.Receive", true);
            Plc.Set(Plc.Machine, "Restart.Complete", true);
            Assert.True(Plc.Wait(Plc.Machine, "Restart.Request", false));
            Assert.True(Support.Wait(() => !m.SystemState.Loading));
            Plc.Set(Plc.Machine, "Restart.Receive", false);
            Plc.Set(Plc.Machine, "Restart.Complete", false);
            m.GetCurrentWorkOrder(out string no, out int batch);
            // After the handshake completes, no current order is reported.
            Assert.Equal("", no);
        }

        [Fact]
        public void AutoManualAndPauseAreWrittenToThePlc()
        {
            ProcessMachine m = Controller.Machine;
            // With the PLC reporting not auto, AM must write manual on and auto off.
            Plc.Set(Plc.Machine, "State.Auto", false);
            Assert.True(Support.Wait(() => !m.SystemState.Auto));
            m.AM();
            Assert.True(Plc.Wait(Plc.Machine, "PC.Manual", true));
            Assert.Equal("false", Plc.Get(Plc.Machine, "PC.Auto"));

            m.Pause(true);
            Assert.True(Plc.Wait(Plc.Machine, "PC.Pause", true));
            m.Pause(false);
            Assert.True(Plc.Wait(Plc.Machine, "PC.Pause", false));
        }

        [Fact]
        public void ChangeLanguageRendersTheAlarmTextsAgain()
        {
            ProcessMachine m = Controller.Machine;
            Plc.Set(Plc.Machine, "Alarm.7", true);
            Assert.True(Support.Wait(() => m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC007")));
            Assert.Equal("急停按下", m.AlarmMsg.Alarms.Single(a => a.AlarmCode == "PLC007").AlarmText);
            // ChangeLanguage reads the language from this shared dictionary. The finally restores
            // it and clears the alarm, so later tests see the default texts and no PLC007.
            Controller.Config["Language"] = "2";
            try
            {
                m.ChangeLanguage();
                Assert.Equal("Emergency stop pressed", m.AlarmMsg.Alarms.Single(a => a.AlarmCode == "PLC007").AlarmText);
            }
            finally
            {
                Controller.Config["Language"] = Support.Config["Language"];
                Plc.Set(Plc.Machine, "Alarm.7", false);
            }
            Assert.True(Support.Wait(() => !m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC007")));
        }

        [Fact]
        public void HostScaleAndMachineAlarmsAreListedAndRecordedWithTheRunningSection()
        {
            ProcessMachine m = Controller.Produce("WO-ALARM", 2);
            // Raising the request gives scale 1 a measuring section, so the alarm can be tied to
            // that order and batch.
            Plc.Set(1, "Request", true);
            Assert.True(Support.Wait(() => m.HostScales[0].MeasuringSection?.WorkOrderNo == "WO-ALARM"));
            int batch = m.HostScales[0].MeasuringSection.CurrentBatch;
            // The log is emptied, so each alarm must be recorded exactly once. PLC001 is recorded
            // with the order and batch, while PLC007 is recorded with no order.
            Support.Execute("delete from t_SYS_AlarmLog");
            Plc.Set(Plc.Machine, "Alarm.1", true);
            Plc.Set(Plc.Machine, "Alarm.7", true);
            try
            {
                Assert.True(Support.Wait(() => m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC001") && m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC007")));
                Assert.True(Support.Wait(() => 1.Equals(Support.Scalar("select count(*) from t_SYS_AlarmLog where AlarmCode = @c and WorkOrderNo = @no and Batch = @b", "@c", "PLC001", "@no", "WO-ALARM", "@b", batch))));
                Assert.True(Support.Wait(() => 1.Equals(Support.Scalar("select count(*) from t_SYS_AlarmLog where AlarmCode = @c and WorkOrderNo is null", "@c", "PLC007"))));
            }
            finally
            {
                Plc.Set(Plc.Machine, "Alarm.1", false);
                Plc.Set(Plc.Machine, "Alarm.7", false);
            }
            Assert.True(Support.Wait(() => !m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC001" || a.AlarmCode == "PLC007")));
        }

        [Fact]
        public void TheScheduleAndTheBinStockListsFollowTheDatabase()
        {
            ProcessMachine m = Controller.Machine;
            Controller.NewOrder("WO-LIST", 4);
            // UpdateWorkOrderSchedule is called directly rather than waited for. Batch shows the 4
            // given as target batches, TargetBatch is 0 for a new order, and FormulaNo is F001 for
            // formula F-0001.
            m.UpdateWorkOrderSchedule();
            Assert.Equal(new object[] { "F001", 4, 0, 1, "A" }, m.ScheduleModels.Where(o => o.WorkOrderNo == "WO-LIST").Select(o => new object[] { o.FormulaNo, o.Batch, o.TargetBatch, o.OrderState, o.LineNo }).Single());
            // 磅秤报告库存变化时重新读取料仓库存
            Support.Execute("update t_MFG_Bucket set Qty = 480 where BucketNo = @s0", "@s0", "B102");
            // Only the StockChanged signal makes the machine reread the stock, so 480 must come
            // from the database change above.
            Plc.Set(1, "StockChanged", true);
            Assert.True(Support.Wait(() => m.BucketStockModels.Any(b => b.BucketNo == "B102" && b.MaterialStock == "480")));
        }

        [Fact]
        public void AScaleWithoutServerIsLeftOutAndTheOthersAreBuilt()
        {
            // 另建一个控制器，服务器指向没有 PLC 的端口，不影响测试用的控制器
            var servers = Start.Program.ReadServers().Where(s => s.Num != 3).ToList();
            servers.ForEach(s => s.Endpoint = "127.0.0.1:1");
            ProcessMachine other = new ProcessMachine(Controller.Config, servers, Start.Program.ReadAlarmLanguage(), Start.Program.ReadLanguages());
            Assert.Equal(3, other.HostScales.Length);
            Assert.NotNull(other.HostScales[0]);
            Assert.NotNull(other.HostScales[1]);
            Assert.Null(other.HostScales[2]);
            Assert.NotNull(other.MixerMachine);
        }
    }
}
