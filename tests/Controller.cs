/*
 * Builds one controller lazily and shares it across every test. It uses the support configuration
 * with overrides for a middle bucket, a rubber scale, barcode checking and bucket locks. Its
 * helpers play the PLC side of each handshake through Plc.Set and Plc.Wait, and seed orders
 * through Support.Execute. Produce chains NewOrder, Reset, SystemStart and the PLC running signal.
 * Batch then drives one batch of the sample formula on an order that Produce has started. Helpers
 * ignore the results of their waits, so a step that times out only shows up in a caller's later
 * assertion.
 */
using ControllerLib.Business.Component;
using ControllerLib.Business.Model;
using System.Collections.Generic;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// 测试用的控制器：与启动程序一样创建（整个测试进程只有一个，它一直连接 PLC 替身）；
    /// 第二台秤带中间桶，有胶料秤，开启扫码防呆与桶锁
    /// </summary>
    static class Controller
    {
        /// <summary>
        /// A copy of Support.Config, so the overrides do not change it. Tests can still edit this
        /// dictionary, as the language test does.
        /// </summary>
        public static readonly Dictionary<string, string> Config = new Dictionary<string, string>(Support.Config)
        {
            ["MiddleBucket"] = "NYN",
            ["ExistRubberScale"] = "Y",
            ["FoolProofing"] = "Y",
            ["BucketLock"] = "Y",
        };

        private static ProcessMachine machine;

        public static ProcessMachine Machine
        {
            get
            {
                if (machine == null)
                {
                    // Set before StartController. The barcode test expects this name in the booked
                    // row's op1.
                    MachineAttribute.UserName = "LanteBex";
                    machine = Start.Program.StartController(Config, Start.Program.ReadLanguages());
                    // 连接后实时信号、各秤和密炼机的实时值都已订阅
                    Plc.Set(Plc.Machine, "State.Manual", true);
                    Plc.Set(1, "ScaleValue", 1.5);
                    Plc.Set(2, "ScaleValue", 2.5);
                    Plc.Set(Plc.Rubber, "ScaleValue", 3.5);
                    Plc.Set(Plc.Mixer, "Auto", true);
                    Support.Wait(() => machine.SystemState.Manual && machine.HostScales[0].ScaleProperty.ScaleValue == 1.5
                        && machine.HostScales[1].ScaleProperty.ScaleValue == 2.5 && machine.RubberScale.ScaleProperty.ScaleValue == 3.5 && machine.MixerMachine.MixerProperty.Auto, 20);
                }
                return machine;
            }
        }

        /// <summary>
        /// 新工单（示例配方：1 号秤两段，2 号秤一段），本机台其它工单都设为完成
        /// </summary>
        public static void NewOrder(string workOrderNo, int batches, string formulaGuid = "F-0001")
        {
            // Every other order of machine 1 is set to state 3 and any earlier rows with this
            // number are removed, so reruns start fresh. The new order is inserted in state 1 with
            // TargetBatchNum = batches and BatchNum 0.
            Support.Execute("update t_MFG_WorkOrder set OrderState = @done where MachineID = @machine", "@done", 3, "@machine", 1);
            Support.Execute("delete from t_MFG_WorkOrder where WorkOrderNo = @no", "@no", workOrderNo);
            Support.Execute("delete from t_MFG_WeighingRecord where WorkOrderNo = @no", "@no", workOrderNo);
            Support.Execute(@"insert into t_MFG_WorkOrder (WorkOrderNo, FormulaGUID, LineID, MachineID, OrderState, TargetBatchNum, BatchNum, OrderWeight, FinishWeight, BU_Code, Sequence, JumpFlag)
                values (@no, @f, @line, @machine, @state, @b, @zero, @weight, @zero, @bu, @seq, @zero)", "@no", workOrderNo, "@f", formulaGuid, "@b", batches,
                "@line", "A", "@machine", 1, "@state", 1, "@weight", 100, "@zero", 0, "@bu", "BU1", "@seq", 1);
        }

        /// <summary>
        /// 复位后系统启动，再由 PLC 给出“PC 运行中”开始生产
        /// </summary>
        public static ProcessMachine Produce(string workOrderNo, int batches, string formulaGuid = "F-0001")
        {
            ProcessMachine m = Machine;
            NewOrder(workOrderNo, batches, formulaGuid);
            Reset(m);
            // MeasurementStart is cleared on both scales, so tests can wait for the controller to
            // write 1.
            Plc.Set(1, "MeasurementStart", 0);
            Plc.Set(2, "MeasurementStart", 0);
            // Running is dropped before SystemStart, so setting it true afterwards is a change the
            // controller sees once loading has finished. Order state 2 shows production has begun,
            // and Scalar's boxed int is compared with 2.Equals.
            Plc.Set(Plc.Machine, "State.Running", false);
            m.SystemStart();
            Support.Wait(() => !m.SystemState.Loading);
            Plc.Set(Plc.Machine, "State.Running", true);
            Support.Wait(() => 2.Equals(Support.Scalar("select OrderState from t_MFG_WorkOrder where WorkOrderNo = @no", "@no", workOrderNo)));
            return m;
        }

        /// <summary>
        /// 复位（PLC 应答复位交握）
        /// </summary>
        public static void Reset(ProcessMachine m)
        {
            // Restart raises Restart.Request. The test answers with Receive and Complete, waits
            // for loading to end, then clears both flags so the next reset starts from false.
            m.Restart(false);
            Plc.Wait(Plc.Machine, "Restart.Request", true);
            Plc.Set(Plc.Machine, "Restart.Receive", true);
            Plc.Set(Plc.Machine, "Restart.Complete", true);
            Support.Wait(() => !m.SystemState.Loading);
            Plc.Set(Plc.Machine, "Restart.Receive", false);
            Plc.Set(Plc.Machine, "Restart.Complete", false);
        }

        /// <summary>
        /// 秤请求配方、称量结束
        /// </summary>
        public static void Weigh(int scale)
        {
            // Each flag is raised and then waited on until the controller clears it, which is the
            // controller's acknowledgement. Plc.Get returns text, hence the comparison with
            // "false".
            Plc.Set(scale, "Request", true);
            Support.Wait(() => Plc.Get(scale, "Request") == "false");
            Plc.Set(scale, "WeighDone", true);
            Support.Wait(() => Plc.Get(scale, "WeighDone") == "false");
        }

        /// <summary>
        /// A 线叫料交握（PLC 发起）
        /// </summary>
        public static void CallA()
        {
            // Start and Request are raised together. Request is dropped once Receive goes true,
            // and Start is dropped only after Receive falls again.
            Plc.Set(Plc.Machine, "A_Call.Start", true);
            Plc.Set(Plc.Machine, "A_Call.Request", true);
            Plc.Wait(Plc.Machine, "A_Call.Receive", true);
            Plc.Set(Plc.Machine, "A_Call.Request", false);
            Plc.Wait(Plc.Machine, "A_Call.Receive", false);
            Plc.Set(Plc.Machine, "A_Call.Start", false);
        }

        /// <summary>
        /// 秤排料：进料翻板完成后秤斗排料（中间桶秤排中间桶），排料完成
        /// </summary>
        public static void Discharge(int scale, bool middle = false)
        {
            // With middle set, the run and done signals are the MiddleDischarge ones used by the
            // scale with the middle bucket.
            string run = middle ? "MiddleDischargeRun" : "DischargeRun";
            Plc.Set(scale, "DischargeFlagDone", true);
            Plc.Wait(scale, run, true);
            Plc.Set(scale, run, false);
            Plc.Set(scale, middle ? "MiddleDischargeDone" : "DischargeDone", true);
            Support.Wait(() => Plc.Get(scale, middle ? "MiddleDischargeDone" : "DischargeDone") == "false");
        }

        /// <summary>
        /// 一个批次：第 1 段（1 号秤、2 号中间桶秤）称量、检重、排料，第 2 段（1 号秤）称量、排料；weighed 为 1 时 1 号秤第 1 段已称量
        /// </summary>
        public static void Batch(ProcessMachine m, int weighed = 0)
        {
            // Pass weighed = 1 when the caller has already raised scale 1's request for section 1,
            // so it is not weighed twice.
            if (weighed < 1) Weigh(1);
            Weigh(2);
            // Scale 2 first discharges for the check weighing. CheckDone must follow before
            // section 1's discharges are all ready.
            Plc.Wait(2, "DischargeRun", true);
            Plc.Set(2, "DischargeRun", false);
            Plc.Set(2, "CheckDone", true);
            Support.Wait(() => Section(m, 1).ScaleDischarges.All(d => d.KeepReady));
            CallA();
            Discharge(1);
            // Scale 2 discharges into its middle bucket. Section 2 is weighed only after section 1
            // reports Complete.
            Discharge(2, true);
            Support.Wait(() => Section(m, 1).SectionDischargeStatus == ControllerLib.Business.Enum.SectionDischargeEnum.Complete);
            Weigh(1);
            Support.Wait(() => Section(m, 2).ScaleDischarges.All(d => d.KeepReady));
            CallA();
            Discharge(1);
        }

        /// <summary>
        /// Single throws unless exactly one section of the current order has this number.
        /// </summary>
        public static SectionDischargeModel Section(ProcessMachine m, int section)
        {
            return m.CurrentWorkOrder.SectionDischarges.Single(s => s.Section == section);
        }
    }
}
