/*
 * Runs the production controller while the tests play the line, scales, mixer and rubber scale
 * through Plc. A test starts an order with Controller.Produce or ProduceLocal. It then sets the
 * tags a PLC would set and polls with Wait for the tags and model state the controller writes
 * back. Order progress is read from t_MFG_WorkOrder, where OrderState is 2 during the batches and
 * 3 once the last batch is done. Tests that switch modes or change config restore them in finally
 * blocks.
 */
using ControllerLib.Business.Component;
using ControllerLib.Business.Enum;
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 生产：PLC（生产线、各秤、密炼机）由测试通过 PLC 替身扮演
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// Returns the raw scalar, so callers compare it with boxed ints such as 1.Equals(...) or
        /// Assert.Equal(2, ...).
        /// </summary>
        private static object Order(string column, string workOrderNo)
        {
            return Support.Scalar("select " + column + " from t_MFG_WorkOrder where WorkOrderNo = @no", "@no", workOrderNo);
        }

        [Fact]
        public void WeighASectionAndCheckWeighTheMiddleBucket()
        {
            // Starts a two-batch order; scale 1 reports MeasurementStart, and the test's Request
            // makes the controller write the recipe.
            ProcessMachine m = Controller.Produce("WO-WEIGH", 2);
            Assert.True(Plc.Wait(1, "MeasurementStart", 1));
            Plc.Set(1, "Request", true);
            Assert.True(Plc.Wait(1, "WorkOrderNo", "WO-WEIGH"));
            // Section 1 row 1 on scale 1 holds M001 with set 50.0, stop 49.5 and upper limit 50.5;
            // an empty Row2 means there is no second material.
            Assert.Equal(new[] { "1", "M001", "50.0", "49.5", "50.5", "NO.1" },
                new[] { "Section", "Row1.MaterialNo", "Row1.SetValue", "Row1.StopValue", "Row1.OverproofUp", "Row1.ConduitNo" }.Select(t => Plc.Get(1, t)));
            Assert.Equal("", Plc.Get(1, "Row2.MaterialNo"));
            Plc.Set(1, "WeighDone", true);
            // WeighDone on scale 1 makes the host-scale discharge of section 1 ready.
            Assert.True(Support.Wait(() => Controller.Section(m, 1).ScaleDischarges.Single(d => d.ScaleType == ScaleTypeEnum.HostScale).KeepReady));

            // 中间桶秤：称完先排入中间桶，检重完成后才备妥
            Controller.Weigh(2);
            Assert.Equal("M004", Plc.Get(2, "Row2.MaterialNo"));
            Assert.True(Plc.Wait(2, "DischargeRun", true));
            Assert.False(Controller.Section(m, 1).ScaleDischarges.Single(d => d.ScaleType == ScaleTypeEnum.DeputyScale).KeepReady);
            // DischargeRun is cleared before CheckDone, matching the order of the tags; only then
            // does the deputy discharge become ready.
            Plc.Set(2, "DischargeRun", false);
            Plc.Set(2, "CheckDone", true);
            Assert.True(Support.Wait(() => Controller.Section(m, 1).ScaleDischarges.Single(d => d.ScaleType == ScaleTypeEnum.DeputyScale).KeepReady));
            // Once both scales are ready, the host scale's measuring section is cleared and
            // section 1 is held as its StaySection.
            Assert.True(Support.Wait(() => m.HostScales[1].MeasuringSection.WorkOrderNo == ""));
            Assert.Equal(1, m.HostScales[1].StaySection.Section);
        }
    
        /// <summary>
        /// 就地模式下由 A 线叫料排料
        /// </summary>
        private static ProcessMachine ProduceLocal(string workOrderNo, int batches, string formulaGuid = "F-0001")
        {
            // SystemButtonRun is static and shared by all tests; it is set to Running before every
            // local production.
            MachineAttribute.SystemButtonRun = CommonControl.SRunEnum.Running;
            // Remote is cleared before Local is set, so the two mode tags are not both on between
            // the writes.
            Plc.Set(Plc.Machine, "State.Remote", false);
            Plc.Set(Plc.Machine, "State.Local", true);
            ProcessMachine m = Controller.Produce(workOrderNo, batches, formulaGuid);
            // Waits until the controller has seen local mode before returning the machine.
            Support.Wait(() => m.SystemState.Loacl);
            return m;
        }

        [Fact]
        public void LineACallsForMaterialAndTheReadySectionDischarges()
        {
            ProcessMachine m = ProduceLocal("WO-CALL", 1);
            Controller.Weigh(1);
            // 段未全部备妥时叫料不排料
            Controller.CallA();
            Assert.Equal(SectionDischargeEnum.WaitingDischarge, Controller.Section(m, 1).SectionDischargeStatus);
            Controller.Weigh(2);
            Plc.Wait(2, "DischargeRun", true);
            Plc.Set(2, "DischargeRun", false);
            Plc.Set(2, "CheckDone", true);
            Assert.True(Support.Wait(() => Controller.Section(m, 1).ScaleDischarges.All(d => d.KeepReady)));
            // With every discharge ready, the same call now moves the section to Discharging.
            Controller.CallA();
            Assert.Equal(SectionDischargeEnum.Discharging, Controller.Section(m, 1).SectionDischargeStatus);
        }

        [Fact]
        public void AFinishedBatchIsRecordedAndDischargeAdvancesTheBatchAndTheLastBatchEndsTheOrder()
        {
            ProcessMachine m = ProduceLocal("WO-END", 2);
            // Completing batch 1 sets BatchNum to 1, keeps OrderState 2 and writes one valid
            // weighing record for that batch.
            Controller.Batch(m);
            Assert.True(Support.Wait(() => 1.Equals(Order("BatchNum", "WO-END"))));
            Assert.Equal(2, Order("OrderState", "WO-END"));
            Assert.Equal(1, Convert.ToInt32(Support.Scalar("select count(*) from t_MFG_WeighingRecord where WorkOrderNo = @s0 and Batch = 1 and IsValid = 1", "@s0", "WO-END")));
            // The order moves to batch 2, and every section is reset to WaitingDischarge.
            Assert.True(Support.Wait(() => m.CurrentWorkOrder.CurrentBatch == 2));
            Assert.All(m.CurrentWorkOrder.SectionDischarges, s => Assert.Equal(SectionDischargeEnum.WaitingDischarge, s.SectionDischargeStatus));
            // 第 2 批次的配方下载到秤
            Plc.Set(1, "Request", true);
            Assert.True(Plc.Wait(1, "CurrentBatch", 2));
            Plc.Set(1, "WeighDone", true);
            // Waits for WeighDone to read false again before finishing the last batch.
            Support.Wait(() => Plc.Get(1, "WeighDone") == "false");

            // Finishing batch 2 of 2 ends the order: OrderState 3, BatchNum 2 and an empty current
            // order.
            Controller.Batch(m, 1);
            Assert.True(Support.Wait(() => 3.Equals(Order("OrderState", "WO-END"))));
            Assert.Equal(2, Order("BatchNum", "WO-END"));
            m.GetCurrentWorkOrder(out string no, out int batch);
            Assert.Equal("", no);
            // 工单列表清空后复位
            Assert.True(Plc.Wait(Plc.Machine, "Restart.Request", true));
            Controller.Reset(m);
        }
    
        [Fact]
        public void InRemoteModeAMixerCallWaitsForTheReadySectionAndThePcReportsTheDischarge()
        {
            // Remote mode with mixer control mode makes the mixer's call, not a line-A call, drive
            // the discharge.
            MachineAttribute.SystemButtonRun = CommonControl.SRunEnum.Running;
            Plc.Set(Plc.Machine, "State.Local", false);
            Plc.Set(Plc.Machine, "State.Remote", true);
            Plc.Set(Plc.Mixer, "MixerControlMode", true);
            try
            {
                ProcessMachine m = Controller.Produce("WO-REMOTE", 1);
                Assert.True(Support.Wait(() => m.SystemState.Remote && m.MixerMachine.MixerValveState.MixerControlMode));
                Controller.Weigh(1);
                // 密炼机先叫料：段还未备妥，叫料保留到备妥时排料
                Plc.Set(Plc.Mixer, "HostCall", true);
                // The call is held as RemoteCall while the section still waits.
                Assert.True(Support.Wait(() => Controller.Section(m, 1).RemoteCall));
                Assert.Equal(SectionDischargeEnum.WaitingDischarge, Controller.Section(m, 1).SectionDischargeStatus);
                Controller.Weigh(2);
                Plc.Wait(2, "DischargeRun", true);
                Plc.Set(2, "DischargeRun", false);
                Plc.Set(2, "CheckDone", true);
                // Once the deputy scale is ready, the held call starts the discharge without a
                // second call.
                Assert.True(Support.Wait(() => Controller.Section(m, 1).SectionDischargeStatus == SectionDischargeEnum.Discharging));
                Controller.Discharge(1);
                Controller.Discharge(2, true);
                // 远端排料完成交握
                Assert.True(Plc.Wait(Plc.Machine, "A_DischargeComplete.Request", true));
                Plc.Set(Plc.Machine, "A_DischargeComplete.Receive", true);
                Plc.Set(Plc.Machine, "A_DischargeComplete.Complete", true);
                Assert.True(Plc.Wait(Plc.Machine, "A_DischargeComplete.Request", false));
                Assert.Equal(SectionDischargeEnum.Complete, Controller.Section(m, 1).SectionDischargeStatus);
                Assert.False(Controller.Section(m, 1).RemoteCall);
            }
            finally
            {
                // Clears the handshake and mode tags even on failure, so later tests can enter
                // local mode.
                Plc.Set(Plc.Machine, "A_DischargeComplete.Receive", false);
                Plc.Set(Plc.Machine, "A_DischargeComplete.Complete", false);
                Plc.Set(Plc.Machine, "State.Remote", false);
                Plc.Set(Plc.Mixer, "MixerControlMode", false);
            }
        }

        [Fact]
        public void TheMixerCountsItsBatchesAndIsStartedAndResetByHand()
        {
            ProcessMachine m = ProduceLocal("WO-MIX", 2);
            // MixerStart writes the order to the mixer: its number, CurrentBatch 1 and Start true,
            // for a two-batch order.
            m.MixerStart();
            Assert.True(Plc.Wait(Plc.Mixer, "WorkOrderNo", "WO-MIX"));
            Assert.Equal(new[] { "1", "true" }, new[] { Plc.Get(Plc.Mixer, "CurrentBatch"), Plc.Get(Plc.Mixer, "Start") });
            Assert.Equal(2, m.MixerMachine.CurrentWorkOrder.Batch);
            // The first BatchDone gives NextFlag 1 and CurrentBatch 2. The second, on the last
            // batch, gives NextFlag 3 and clears the mixer's order.
            Plc.Set(Plc.Mixer, "BatchDone", true);
            Assert.True(Plc.Wait(Plc.Mixer, "NextFlag", 1));
            Assert.Equal("2", Plc.Get(Plc.Mixer, "CurrentBatch"));
            Plc.Set(Plc.Mixer, "BatchDone", true);
            Assert.True(Plc.Wait(Plc.Mixer, "NextFlag", 3));
            Assert.Equal("", m.MixerMachine.CurrentWorkOrder.WorkOrderNo);

            // Restart is set false first, so the wait below can only pass after MixerReset sets
            // it.
            Plc.Set(Plc.Mixer, "Restart", false);
            m.MixerReset();
            Assert.True(Plc.Wait(Plc.Mixer, "Restart", true));
        }

        [Fact]
        public void TheRubberScaleWeighsMaterialByMaterialAndTheConveyorHandsTheSectionOn()
        {
            // The rubber formula and its two materials are inserted only when F-RUB is missing, so
            // reruns reuse them.
            if (Support.Scalar("select GUID from t_MFG_Formula where GUID = @s0", "@s0", "F-RUB") == null)
            {
                Support.Execute("insert into t_MFG_Formula (GUID, FormulaCode, FormulaName) values (@s0, @s1, @s2)", "@s0", "F-RUB", "@s1", "FR1", "@s2", "胶料配方");
                foreach (string no in new[] { "R01", "R02" })
                {
                    Support.Execute("insert into t_MFG_Material (MaterialNo, MaterialName, MaterialType) values (@no, @no, @s0)", "@s0", "15", "@no", no);
                    // R01 and R02 are weighed on scale 0 in section 1 in sequence 1 then 2, each
                    // with set value 20.
                    Support.Execute(@"insert into t_MFG_FormulaDetail (FormulaGUID, ScaleNo, Section, Interval, Sequence, MaterialNo, SetValue, Speed, [Drop], StopValue, OverproofUp, OverproofDown, Inch, ChannelNo)
                        values (@f, @scale, @section, @zero, @seq, @no, @set, @speed, @drop, @stop, @tolerance, @tolerance, @inch, @channel)", "@f", "F-RUB", "@scale", 0, "@section", 1, "@zero", 0,
                        "@seq", no == "R01" ? 1 : 2, "@no", no, "@set", 20, "@speed", 2, "@drop", 1, "@stop", 0.5, "@tolerance", 0.5, "@inch", 0.2, "@channel", 1);
                }
            }
            ProcessMachine m = ProduceLocal("WO-RUB", 1, "F-RUB");
            Assert.True(Plc.Wait(Plc.Rubber, "MaterialNo", "R01"));
            // The set value 20 appears as "20.0", with one decimal.
            Assert.Equal("20.0", Plc.Get(Plc.Rubber, "SetValue"));
            Plc.Set(Plc.Rubber, "WeighDone", true);
            Assert.True(Plc.Wait(Plc.Rubber, "MaterialNo", "R02"));
            // After the first WeighDone, R01 is MeteringComplete and R02 is Metering.
            Assert.Equal(new[] { MeteringEnum.MeteringComplete, MeteringEnum.Metering }, m.RubberScale.MeasuringSection.FormulaDetailModels.Select(f => f.MeteringEnum).ToArray());
            Plc.Set(Plc.Rubber, "WeighDone", true);
            // 称完即排到输送机
            Assert.True(Plc.Wait(Plc.Rubber, "DischargeRun", true));
            // BatchNum reaches 1 once the rubber scale's discharge has started.
            Assert.True(Support.Wait(() => 1.Equals(Order("BatchNum", "WO-RUB"))));
            Plc.Set(Plc.Rubber, "DischargeRun", false);
            Plc.Set(Plc.Rubber, "DischargeDone", true);
            // DischargeDone puts the section on the conveyor as the single StaySection of WO-RUB.
            Assert.True(Support.Wait(() => m.RubberScale.StaySection.Count == 1));
            Assert.Equal("WO-RUB", m.RubberScale.StaySection[0].WorkOrderNo);
            // 叫胶料：输送机交料，工单完成
            Plc.Set(Plc.Rubber, "Call", true);
            // The call starts MiddleDischargeRun; ConveyorDone empties StaySection, and the order
            // ends with OrderState 3.
            Assert.True(Plc.Wait(Plc.Rubber, "MiddleDischargeRun", true));
            Plc.Set(Plc.Rubber, "MiddleDischargeRun", false);
            Plc.Set(Plc.Rubber, "ConveyorDone", true);
            Assert.True(Support.Wait(() => m.RubberScale.StaySection.Count == 0));
            Assert.True(Support.Wait(() => 3.Equals(Order("OrderState", "WO-RUB"))));
            m.GetCurrentWorkOrder(out string no2, out int batch);
            Assert.Equal("", no2);
            Plc.Wait(Plc.Machine, "Restart.Request", true);
            Controller.Reset(m);
        }
    
        [Fact]
        public void TheLightsFollowTheProductionAndTheWatchdogReportsTheRemoteDatabase()
        {
            ProcessMachine m = ProduceLocal("WO-LIGHT", 1);
            // 管道阀门打开即为配料中
            Plc.Set(1, "Conduit1", true);
            Assert.True(Plc.Wait(Plc.Machine, "Light.AMetering", true));
            Plc.Set(1, "Conduit1", false);
            Assert.True(Plc.Wait(Plc.Machine, "Light.AMetering", false));
            Controller.Weigh(1);
            Controller.Weigh(2);
            Plc.Wait(2, "DischargeRun", true);
            Plc.Set(2, "DischargeRun", false);
            Plc.Set(2, "CheckDone", true);
            // AReady lights once both scales are ready, and ADischarge after line A calls.
            Assert.True(Plc.Wait(Plc.Machine, "Light.AReady", true));
            Controller.CallA();
            Assert.True(Plc.Wait(Plc.Machine, "Light.ADischarge", true));

            string remote = Controller.Config["RemoteDBIP"];
            // Pointing RemoteDBIP at port 1 of the loopback address makes the check fail. Centre's
            // PC.RemoteDBAlarm goes on, an alarm from source 1000 is listed and PC001 is logged.
            Controller.Config["RemoteDBIP"] = "127.0.0.1:1";
            try
            {
                Assert.True(Plc.Wait(Plc.Centre, "PC.RemoteDBAlarm", true));
                Assert.True(Support.Wait(() => m.SystemState.RemoteDatabaseConnection && m.AlarmMsg.Alarms.Any(a => a.Source == 1000 && a.AlarmText == "远程数据库连接失败")));
                Assert.True(Support.Wait(() => Support.Scalar("select id from t_SYS_AlarmLog where AlarmCode = @s0", "@s0", "PC001") != null));
            }
            finally
            {
                Controller.Config["RemoteDBIP"] = remote;
            }
            Assert.True(Plc.Wait(Plc.Centre, "PC.RemoteDBAlarm", false));
            // After the address is restored, the alarm tag drops and RemoteDatabaseConnection
            // reads false with no source 1000 alarms left.
            Assert.True(Support.Wait(() => !m.SystemState.RemoteDatabaseConnection && !m.AlarmMsg.Alarms.Any(a => a.Source == 1000)));
        }

        /// <summary>
        /// 报警指示灯（Type 1-3）由 WPF 界面线程更新，这里不运行；报警点 PLC007 不属于某台秤
        /// </summary>
        [Fact]
        public void MachineStateAndAlarmsComeFromThePlcButTheWpfIndicatorLinesAreNotRun()
        {
            // Uses the controller's shared machine without starting an order.
            ProcessMachine m = Controller.Machine;
            Plc.Set(Plc.Machine, "State.Paused", true);
            Plc.Set(Plc.Machine, "State.PLCError", true);
            Assert.True(Support.Wait(() => m.SystemState.Pause && m.SystemState.PLCError));
            Plc.Set(Plc.Machine, "State.Paused", false);
            Plc.Set(Plc.Machine, "State.PLCError", false);
            Assert.True(Support.Wait(() => !m.SystemState.Pause && !m.SystemState.PLCError));

            // Deletes earlier log rows for both codes, so the count of 1 below comes from this run
            // only.
            Support.Execute("delete from t_SYS_AlarmLog where AlarmCode in (@s0, @s1)", "@s0", "PLC007", "@s1", "MIX002");
            Plc.Set(Plc.Machine, "Alarm.7", true);
            Plc.Set(Plc.Mixer, "Alarm.2", true);
            // Machine Alarm.7 lists PLC007 from source 100, and mixer Alarm.2 lists the pressure
            // alarm from source 10. They are logged under groups Machine and Mixer.
            Assert.True(Support.Wait(() => m.AlarmMsg.Alarms.Any(a => a.Source == 100 && a.AlarmCode == "PLC007") && m.AlarmMsg.Alarms.Any(a => a.Source == 10 && a.AlarmText == "密炼机压力异常")));
            Assert.True(Support.Wait(() => Support.Scalar("select AlarmGroup from t_SYS_AlarmLog where AlarmCode = @s0", "@s0", "PLC007") as string == "Machine"
                && Support.Scalar("select AlarmGroup from t_SYS_AlarmLog where AlarmCode = @s0", "@s0", "MIX002") as string == "Mixer"));
            Plc.Set(Plc.Machine, "Alarm.7", false);
            Plc.Set(Plc.Mixer, "Alarm.2", false);
            Assert.True(Support.Wait(() => !m.AlarmMsg.Alarms.Any(a => a.AlarmCode == "PLC007" || a.AlarmCode == "MIX002")));
            // After being raised and cleared, PLC007 has exactly one log row.
            Assert.Equal(1, Convert.ToInt32(Support.Scalar("select count(*) from t_SYS_AlarmLog where AlarmCode = @s0", "@s0", "PLC007")));
        }

        [Fact]
        public void TheOperatorShortensTheRunningOrderAndReadsIt()
        {
            ProcessMachine m = ProduceLocal("WO-SHORT", 3);
            // The running order reports its number and batch 1 of 3.
            m.GetCurrentWorkOrder(out string no, out int batch);
            Assert.Equal(new object[] { "WO-SHORT", 1 }, new object[] { no, batch });
            m.MixerStart();
            // UpdateWorkOrderBatch(false) returns 1, and both the order and the mixer's copy drop
            // to a single batch.
            Assert.Equal(1, m.UpdateWorkOrderBatch(false));
            Assert.True(Support.Wait(() => m.CurrentWorkOrder.Batch == 1 && m.MixerMachine.CurrentWorkOrder.Batch == 1));
            Controller.Batch(m);
            // 提前结束的工单回到等待状态（1）
            Assert.True(Support.Wait(() => 1.Equals(Order("OrderState", "WO-SHORT"))));
            // The shortened order keeps BatchNum 1.
            Assert.Equal(1, Order("BatchNum", "WO-SHORT"));
            Plc.Wait(Plc.Machine, "Restart.Request", true);
            Controller.Reset(m);

            // UpdateWorkOrder writes 3 as BatchNum for the order.
            m.UpdateWorkOrder("WO-SHORT", 3);
            Assert.Equal(3, Order("BatchNum", "WO-SHORT"));
        }

        [Fact]
        public void ARushOrderJumpsTheQueue()
        {
            ProcessMachine m = Controller.Machine;
            // WO-Q2 is inserted at sequence 2 with JumpFlag 0, so no jump is possible and the jump
            // order number is empty.
            Controller.NewOrder("WO-Q1", 1);
            Support.Execute(@"insert into t_MFG_WorkOrder (WorkOrderNo, FormulaGUID, LineID, MachineID, OrderState, TargetBatchNum, BatchNum, Sequence, JumpFlag)
                values (@no, @f, @line, @machine, @state, @b, @zero, @seq, @zero)", "@no", "WO-Q2", "@f", "F-0001", "@line", "A", "@machine", 1, "@state", 1, "@b", 1, "@zero", 0, "@seq", 2);
            Assert.False(m.CanJumpOrderQueue());
            Assert.Equal("", m.GetJumpWorkOrderNo());
            // Setting JumpFlag 1 makes WO-Q2 the order that can jump.
            Support.Execute("update t_MFG_WorkOrder set JumpFlag = 1 where WorkOrderNo = @s0", "@s0", "WO-Q2");
            Assert.True(m.CanJumpOrderQueue());
            Assert.Equal("WO-Q2", m.GetJumpWorkOrderNo());
            // After UpdateJumpState no jump is pending, and the refreshed schedule lists WO-Q2
            // before WO-Q1.
            m.UpdateJumpState("WO-Q1", "WO-Q2");
            Assert.False(m.CanJumpOrderQueue());
            m.UpdateWorkOrderSchedule();
            Assert.Equal(new[] { "WO-Q2", "WO-Q1" }, m.ScheduleModels.Select(o => o.WorkOrderNo).ToArray());
            // Only WO-Q2 is deleted at the end.
            Support.Execute("delete from t_MFG_WorkOrder where WorkOrderNo = @s0", "@s0", "WO-Q2");
        }
    }
}
