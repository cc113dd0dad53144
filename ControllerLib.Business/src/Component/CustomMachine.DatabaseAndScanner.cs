/*
 * Links the machine's work-order, alarm, configuration and bucket-stock records in the database
 * with OPC UA signal groups for material buckets and barcode scanning. Several database writes run
 * on a BackgroundWorker so the caller returns at once. The state and batch updates then call
 * UpdateWorkOrderSchedule, which rebuilds ScheduleModels under MachineAttribute.ListLock. Bucket
 * stock from the database and bucket-lock bits read over OPC UA both land on TankNotify properties
 * of TanksRealTime, which are found by reflection from a name made of "TankNotify_N" plus a
 * number. Barcode scanning pairs two countdown timers with BarcodeCodeScanningWrite: a countdown
 * arms a timer, and its Elapsed handler writes a reset value whose write handle marks what was
 * written. InitLoadBarcodeScan sets the scanning side up only when fool-proofing is on, and it
 * creates TanksRealTime before the groups whose handlers use it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

using Common;
using ControllerDAL;
using ControllerLib.Business.Function;
using ControllerLib.Business.Convert;
using ControllerModel;
using ControllerLib.Business.Model;
using ControllerLib.Business.Scales;
using ControllerLib.Business.Event;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using ControllerLib.Business.Enum;
using Opc.Ua.Reference.Client.Event;

namespace ControllerLib.Business.Component
{
    public partial class CustomMachine
    {
        #region 工单操作
        /// <summary>
        /// 更新当前工单状态
        /// </summary>
        protected void OnUpdateWorkOrderState(string WorkOrderNo, int OrderState)
        {
            // The database update runs on a BackgroundWorker thread, so this method returns before
            // the state is stored. RunWorkerAsync returns at once, so the outer catch only sees
            // errors from setting up the worker.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderState(WorkOrderNo, OrderState);

                        }
                        catch (Exception ex)
                        {
                            // A failed update is logged under HisWeight and swallowed, so the
                            // completion handler below still runs.
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        // Reloads ScheduleModels from the database after the update, whether it
                        // succeeded or not, so the schedule picks up the new state.
                        // RunWorkerCompleted is raised on the caller's synchronization context
                        // when there is one.
                        UpdateWorkOrderSchedule();
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }


            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Stores a completion record for a work order on a BackgroundWorker. Unlike the state and
        /// batch updates, it does not reload the schedule afterwards.
        /// </summary>
        protected void AddWorkOrderCompletion(ControllerModel.WorkOrderCompletionModel workOrderCompletionModel)
        {
            try
            {

                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWeighingRecord.AddWorkOrderCompletion(workOrderCompletionModel);

                        }
                        catch (Exception ex)
                        {
                            // Database errors are logged under HisWeight and not rethrown, so the
                            // caller never learns whether the record was saved.
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 更新当前工单执行完成的Batch数
        /// </summary>
        /// <param name="WorkOrderNo"></param>
        protected void UpdateWorkOrderFinishBatch(string WorkOrderNo, int Batch)
        {
            // Follows the same pattern as OnUpdateWorkOrderState: the finished-batch count is
            // written off the calling thread, and the schedule is reloaded afterwards.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboWorkOrder.UpdateWorkOrderFinishBatch(WorkOrderNo, Batch);

                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        // Runs after DoWork ends even when the update threw, because DoWork
                        // catches and logs that exception itself.
                        UpdateWorkOrderSchedule();
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        #endregion

        #region 设备报警相关的操作
        /// <summary>
        /// 记录报警信息
        /// </summary>
        /// <param name="AlarmModel"></param>
        protected void AddMachineAlarm(SysAlarmModel AlarmModel)
        {
            // The alarm log insert runs in the background. Errors from the worker and from setting
            // it up are both logged under HisWeight rather than Error.
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        try
                        {
                            dboSysAlarmLog.AddAlarmLog(AlarmModel);

                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
        }

        #endregion

        #region 基础配置

        /// <summary>
        /// 获取基础配置
        /// </summary>
        private void GetAppConfigList()
        {
            try
            {
                // Each call replaces MachineAttribute.AppConfigList with a new list built from
                // every row returned.
                DataTable dtAppConfig = dboAppConfig.GetAppConfig("");
                MachineAttribute.AppConfigList = new List<AppConfigModel>();
                AppConfigModel appConfigModel;
                foreach (DataRow drAppConfig in dtAppConfig.Rows)
                {
                    appConfigModel = new AppConfigModel();
                    // Int32.Parse throws on an empty or non-numeric id. The catch then logs it,
                    // and the new list keeps only the rows added before that one.
                    appConfigModel.id = Int32.Parse(drAppConfig["id"].ToString());
                    appConfigModel.GroupCode = drAppConfig["GroupCode"].ToString();
                    appConfigModel.ConfigItem = drAppConfig["ConfigItem"].ToString();
                    appConfigModel.ConfigTitle = drAppConfig["ConfigTitle"].ToString();
                    appConfigModel.ConfigValue = drAppConfig["ConfigValue"].ToString();
                    appConfigModel.SerialNumber = drAppConfig["SerialNumber"].ToString();
                    appConfigModel.LanguageWordCode = drAppConfig["LanguageWordCode"].ToString();

                    MachineAttribute.AppConfigList.Add(appConfigModel);
                }



            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
        }
        #endregion

        /// <summary>
        /// Left empty, so inserting into the work-order list triggers nothing here.
        /// </summary>
        private void ListWorkOrders_OnInsert(object sender, NListEventArgs<WorkOrderModel> e)
        {
        }

        /// <summary>
        /// 如果PLC发送的最后一个工单生产完成则删除，此时将工单列表清空，重启动密炼机
        /// </summary>
        private void ListWorkOrders_OnDeleteALL(object sender, EventArgs e)
        {
            try
            {
                // Restart(true) runs only if the list is still empty when this handler runs.
                if (listWorkOrders.Count == 0)
                {
                    Restart(true);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// MixerStart, MixerReset and ProcessHostDischarge are empty in this class, so calling them
        /// does nothing unless a derived class overrides them.
        /// </summary>
        public virtual void MixerStart()
        { }

        public virtual void MixerReset()
        {
        }

        protected virtual void ProcessHostDischarge()
        { }

        /// <summary>
        /// The base version returns true for any pair of flags. A derived class can override it to
        /// return a different result.
        /// </summary>
        protected virtual bool HostReadyDischargeJudge(bool SectionDischargeRemoteCall, bool RemoteCall)
        {
            try
            {

                return true;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// 处理密炼机叫机的信号
        /// </summary>
        protected virtual void OnMixerCallHost()
        {
            try
            {

                // The call is acted on only when the main scale is in remote mode. In local mode
                // it is only logged.
                if (SystemState.Remote)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅远端");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, "Process");

                    // Asks ButtonDischargeJudge about the first entry of MachineAttribute.Lines,
                    // with both flags true. An empty Lines list throws here, and the catch below
                    // logs it.
                    bool canDischarge = ButtonDischargeJudge(MachineAttribute.Lines[0], true, true);

                    if (canDischarge)
                    {
                        //开始启动排料
                        arrLog = new ArrayList();
                        arrLog.Add("可以排料,执行排料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, "Process");
                        // DischargeRun starts only when the judge allows it. Otherwise nothing is
                        // discharged and only a log line is written.
                        DischargeRun();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("没有段可以排料");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, "Process");

                    }
                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("密炼机叫主磅信号，主磅本地端");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, "Process");
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }



        /// <summary>
        /// 获取当前正在生产的工单号,以及批次
        /// </summary>
        public void GetCurrentWorkOrder(out string WorkOrderNo, out int CurrentBatch)
        {
            // Finds the first order in listWorkOrders marked InProduction. The out parameters get
            // its number and CurrentBatch, or an empty string and 0 when there is none or the
            // lookup throws, so callers always get assigned values.
            try
            {
                //获得目前列表中正在生产中的工单
                WorkOrderModel runningWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                if (runningWorkOrder != null)
                {
                    WorkOrderNo = runningWorkOrder.WorkOrderNo;
                    CurrentBatch = runningWorkOrder.CurrentBatch;
                }
                else
                {
                    WorkOrderNo = "";
                    CurrentBatch = 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                WorkOrderNo = "";
                CurrentBatch = 0;
            }
        }

        /// <summary>
        /// 当前的工单号码的current批次
        /// </summary>
        /// <param name="WorkOrderEnd">为true时为完成的工单，false为正在执行的工单</param>
        /// <returns>完成的批次</returns>
        public virtual int UpdateWorkOrderBatch(bool WorkOrderEnd)
        {
            // Finds the in-production order on the calling thread, then changes its batch fields
            // on a BackgroundWorker. It returns without waiting for those changes.
            try
            {
                //获得目前列表中正在生产中的工单
                WorkOrderModel runningWorkOrder = listWorkOrders.Where(wps => wps.WorkOrderProductionEnum == WorkOrderProductionEnum.InProduction).FirstOrDefault();

                if (runningWorkOrder != null)
                {
                    using (BackgroundWorker bw = new BackgroundWorker())
                    {
                        bw.DoWork += (send, args) =>
                        {
                            try
                            {
                                // Only a finished order gets Batch set to CurrentBatch, while
                                // TargetBatch is set in both cases. With CurrentBatch 7 and
                                // WorkOrderEnd true, Batch and TargetBatch both become 7, and so
                                // do Batch and TargetBatch of every formula entry.
                                if (WorkOrderEnd)
                                {
                                    runningWorkOrder.Batch = runningWorkOrder.CurrentBatch;
                                }

                                runningWorkOrder.TargetBatch = runningWorkOrder.CurrentBatch;

                                // CurrentWorkOrder is a separate object, and its Batch is kept in
                                // step only when its number matches the running order. If
                                // CurrentWorkOrder is null this throws, the catch logs it, and the
                                // formula entries stay unchanged.
                                if (CurrentWorkOrder.WorkOrderNo == runningWorkOrder.WorkOrderNo)
                                {
                                    CurrentWorkOrder.Batch = runningWorkOrder.CurrentBatch;
                                }

                                if (runningWorkOrder.ScaleFormulaModels != null)
                                {
                                    runningWorkOrder.ScaleFormulaModels.ForEach(fb => fb.Batch = runningWorkOrder.CurrentBatch);
                                    runningWorkOrder.ScaleFormulaModels.ForEach(fb => fb.TargetBatch = runningWorkOrder.CurrentBatch);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                            }
                        };
                        bw.RunWorkerCompleted += (send, args) =>
                        {
                            bw.Dispose();
                        };
                        bw.RunWorkerAsync();
                    }

                    // The worker does not change CurrentBatch, so this is the running order's
                    // batch count. A return of 0 means no order is in production or the lookup
                    // failed.
                    return runningWorkOrder.CurrentBatch;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                return 0;
            }
        }

        /// <summary>
        /// Synchronous counterpart of UpdateWorkOrderFinishBatch. The caller waits for the database
        /// write, and the schedule is not reloaded afterwards.
        /// </summary>
        public void UpdateWorkOrder(string WorkOrder, int Batch)
        {
            try
            {
                dboWorkOrder.UpdateWorkOrderFinishBatch(WorkOrder, Batch);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
        }

        /// <summary>
        /// 更新工单计划
        /// </summary>
        public void UpdateWorkOrderSchedule()
        {
            try
            {
                // The query runs before the lock is taken, so the lock is held only while the list
                // is rebuilt. If the query throws, the old schedule stays as it was.
                DataTable dt = dboWorkOrder.GetWorkOrderList(2);

                // Clearing and refilling under MachineAttribute.ListLock means readers that take
                // the same lock never see a half-built list. If a row fails to convert, the list
                // keeps only the rows added before it.
                lock (MachineAttribute.ListLock)
                {
                    //清空当前的工单计划
                    ScheduleModels.Clear();

                    //插入新的工单计划
                    if (dt.Rows.Count > 0)
                    {
                        // SerialNo numbers the rows in query order starting at 1, so three rows
                        // get "1", "2" and "3".
                        int SerialNo = 1;
                        foreach (DataRow item in dt.Rows)
                        {
                            // Null numeric columns become 0. The weight columns are parsed as
                            // double and then cast to decimal, so "12.5" gives 12.5m and a null
                            // weight gives decimal.Zero.
                            ScheduleModels.Add(new WorkOrderModel
                            {
                                SerialNo = SerialNo.ToString(),
                                WorkOrderNo = item["WorkOrderNo"].ToString(),
                                FormulaNo = item["ProductNo"].ToString(),
                                Batch = !item.IsNull("TargetBatchNum") ? System.Convert.ToInt32(item["TargetBatchNum"].ToString()) : 0,
                                TargetBatch = !item.IsNull("BatchNum") ? System.Convert.ToInt32(item["BatchNum"].ToString()) : 0,
                                OrderState = !item.IsNull("OrderState") ? System.Convert.ToInt32(item["OrderState"].ToString()) : 0,
                                OrderWeight = !item.IsNull("OrderWeight") ? (decimal)double.Parse(item["OrderWeight"].ToString()) : decimal.Zero,
                                FinishWeight = !item.IsNull("FinishWeight") ? (decimal)double.Parse(item["FinishWeight"].ToString()) : decimal.Zero,
                                LineNo = item["LineID"].ToString()
                            });
                            SerialNo++;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
        }

        /// <summary>
        /// 更新料罐库存列表
        /// </summary>
        public void UpdateBucketStockList()
        {
            try
            {
                // Same rebuild pattern as UpdateWorkOrderSchedule. The stock is read outside the
                // lock, and BucketStockModels is cleared and refilled under
                // MachineAttribute.ListLock.
                DataTable dt = dboBucketStock.GetBucketStock();

                lock (MachineAttribute.ListLock)
                {
                    //清空当前的料罐库存
                    BucketStockModels.Clear();

                    //插入新的料罐库存
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow item in dt.Rows)
                        {
                            // MaterialStock goes through a double round trip, so "3.500" is stored
                            // as "3.5". A null or non-numeric Qty2 throws, which stops the refill
                            // part way, and the error is logged.
                            BucketStockModels.Add(new BucketStockModel
                            {
                                AreaNo = item["AreaNo"].ToString(),
                                BucketNo = item["BucketNo"].ToString(),
                                MaterialNo = item["MaterialNo"].ToString(),
                                MaterialName = item["PartName"].ToString(),
                                MaterialStock = double.Parse(item["Qty2"].ToString()).ToString()
                            });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
        }

        public bool CanJumpOrderQueue()
        {
            bool runValue = false;
            try
            {
                // Returns false when the database call throws, so a failed check never reports
                // that the queue can be jumped.
                runValue = dboWorkOrder.CanJumpOrderQueue();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
            return runValue;
        }

        public string GetJumpWorkOrderNo()
        {
            string WorkOrderNo = "";
            try
            {
                // An empty string comes back when the lookup throws.
                WorkOrderNo = dboWorkOrder.GetJumpWorkOrderNo();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }
            return WorkOrderNo;
        }

        public void UpdateJumpState(string WorkOrderNo, string jWorkOrderNo)
        {
            try
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the jump
                // state was saved.
                dboWorkOrder.UpdateJumpState(WorkOrderNo, jWorkOrderNo);
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
            }

        }

        public void OnManualShow()
        {
            // Passes OpcuaConfig to the ManualWinShow subscribers. With none attached, the call
            // does nothing.
            ManualWinShow?.Invoke(OpcuaConfig);
        }


        /// <summary>
        /// 测试数据库连接状态
        /// </summary>
        private void TestDBConn()
        {
            try
            {
                if (systemConfig.ContainsKey("RemoteDBIP"))
                {

                    string[] RemoteDBIPArr = systemConfig["RemoteDBIP"].ToString().Split(':');

                    string IP = String.IsNullOrEmpty(RemoteDBIPArr[0]) ? "127.0.0.1" : RemoteDBIPArr[0];

                    string Port = RemoteDBIPArr.Length < 2 || String.IsNullOrEmpty(RemoteDBIPArr[1]) ? "80" : RemoteDBIPArr[1];
                    // The probe waits 500 ms. A port that does not parse as an integer throws, and
                    // the catch below logs it.
                    bool DatabaseConnectionLost = !CommonFunction.TestConnection(IP, Int32.Parse(Port), 500);

                    // The alarm group is written only when the probe result differs from
                    // SystemState.RemoteDatabaseConnection. Every item in ZJGroupAlarm then gets
                    // the same value, DatabaseConnectionLost, in one asynchronous write.
                    if (SystemState.RemoteDatabaseConnection != DatabaseConnectionLost)
                    {

                        ZJGroupAlarm.Items.ForEach(v => v.Value = DatabaseConnectionLost);
                        ZJGroupAlarm.AsyncWrite(ZJGroupAlarm.Items.ToArray(), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        #region 扫码枪
        private void InitLoadBarcodeScan()
        {
            try
            {
                // GetMaterialBucketsStock runs first because it creates TanksRealTime on this
                // thread, and the bucket-lock read handler looks tanks up in it.
                // InitLoadMaterialBuckets creates its group on a worker thread, so that group may
                // not exist yet when the next two calls run.
                if (MachineAttribute.FoolProofing)
                {
                    GetMaterialBucketsStock(true);
                    InitLoadMaterialBuckets();
                    InitLoadBarcodeCodeScanning();
                    InitBarcodeScans();
                }
            }
            catch (Exception EX)
            {
                Log.GetIns().WriteErrorLog(EX, Log.LogType.Error);
            }
        }

        public void GetMaterialBucketsStock(bool isInitLoad = false)
        {
            try
            {
                // TanksRealTime is created on the calling thread before the worker starts.
                // GetTankRealTime therefore finds an object to search even while the stock is
                // still loading.
                if (TanksRealTime == null) TanksRealTime = new TanksNotify();
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        // If the query throws, dt stays an empty table and the loop below does
                        // nothing.
                        DataTable dt = new DataTable();
                        try
                        {
                            dt = dboBucketStock.GetTanksAndQty(MachineAttribute.MachineID, MachineAttribute.ScaleType.Length);
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.HisWeight);
                        }
                        try
                        {
                            foreach (DataRow rowValue in dt.Rows)
                            {
                                // signalMark chooses the property prefix: 1 by default, and 3 when
                                // the row's channel is 1 or 2 and the host scale at index 0 or 1
                                // exists and has PORL false. Any other ChannelType keeps 1.
                                int signalMark = 1;
                                if (System.Convert.ToInt32(rowValue["ChannelType"].ToString()) == 1)
                                {
                                    if (HostScales.Count() > 0 && HostScales[0] != null && !HostScales[0].ScaleProperty.PORL)
                                        signalMark = 3;
                                }
                                else if (System.Convert.ToInt32(rowValue["ChannelType"].ToString()) == 2)
                                {
                                    if (HostScales.Count() > 1 && HostScales[1] != null && !HostScales[1].ScaleProperty.PORL)
                                        signalMark = 3;
                                }

                                Type TanksType = TanksRealTime.GetType();
                                // The name is "TankNotify_N", then signalMark, then PlcBucketNo as
                                // two digits. signalMark 3 with bucket 7 gives "TankNotify_N307";
                                // signalMark 1 with bucket 12 gives "TankNotify_N112".
                                string tankName = string.Format("TankNotify_N{0:0}{1:00}", signalMark, System.Convert.ToInt32(rowValue["PlcBucketNo"].ToString()));
                                PropertyInfo propertyInfo = TanksType.GetProperties().FirstOrDefault(x => x.Name == tankName);

                                // A row whose name matches no property of type TankNotify is
                                // skipped without error.
                                if (propertyInfo != null && propertyInfo.PropertyType.Name == "TankNotify")
                                {
                                    TankNotify tank = (TankNotify)propertyInfo.GetValue(TanksRealTime);
                                    // The stock text is normalised through double, so "12.50" is
                                    // shown as "12.5". A non-numeric Qty throws, and the catch
                                    // below stops the rest of the rows.
                                    tank.BucketStock = double.Parse(rowValue["Qty"].ToString()).ToString();

                                    // LowLevel is true only when the stock is strictly below
                                    // BucketLowGaugeValue. With a gauge of 20, a Qty of 19.9 is
                                    // low and 20 is not.
                                    tank.LowLevel = MachineAttribute.BucketLowGaugeValue > double.Parse(rowValue["Qty"].ToString());

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }

        }

        private void InitLoadMaterialBuckets()
        {
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += (send, args) =>
                    {
                        try
                        {
                            // Finds the ProofingBucketsSignal group by name and creates it on the
                            // OPC UA session. The read-complete handler is attached only once the
                            // group exists.
                            Group MaterialBucketsSignalGroup = MachineOpcServer.Groups.Where(n => n.Name == "ProofingBucketsSignal").FirstOrDefault();
                            OpcGroupBucketStock = MachineOpcuaSession.CreateGroup(MaterialBucketsSignalGroup);
                            OpcGroupBucketStock.AsyncReadComplete += OpcGroupBucketStock_AsyncReadComplete;
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                        }
                    };
                    bw.RunWorkerCompleted += (send, args) =>
                    {
                        bw.Dispose();
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        private void OpcGroupBucketStock_AsyncReadComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // A result is applied only if ResultID is true and its status reads "good" in any
                // letter case. Each item's ClientHandle serves as the tank index given to
                // GetTankRealTime.
                if (ItemValues != null)
                {
                    foreach (var item in ItemValues)
                    {
                        if (item.ResultID && item.StatusCode.ToLower() == "good")
                        {
                            TankNotify TankMaterial = GetTankRealTime(item.ClientHandle);
                            if (TankMaterial != null)
                            {
                                // The value must be a boxed bool. Any other type throws, and the
                                // catch logs it and skips the rest of this read's items.
                                TankMaterial.BucketLock = (bool)item.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// Turns an index into the property name "TankNotify_N" plus the number, so 307 finds
        /// TankNotify_N307 as built by GetMaterialBucketsStock. It returns null when no TankNotify
        /// property matches, or when TanksRealTime is null and the lookup throws.
        /// </summary>
        protected TankNotify GetTankRealTime(int Index)
        {
            TankNotify _tankNotify = null;
            try
            {
                Type TanksType = TanksRealTime.GetType();
                PropertyInfo propertyInfo = TanksType.GetProperties().FirstOrDefault(x => x.Name == string.Format("TankNotify_N{0}", Index));
                if (propertyInfo != null && propertyInfo.PropertyType.Name == "TankNotify")
                {
                    _tankNotify = (TankNotify)propertyInfo.GetValue(TanksRealTime);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
            return _tankNotify;
        }

        private void InitLoadBarcodeCodeScanning()
        {
            try
            {
                // Creates the ScanBarcodeProofing group and hooks its write-complete handler
                // before any write can go through BarcodeCodeScanningWrite.
                Group BarcodeCodeScanning = MachineOpcServer.Groups.Where(n => n.Name == "ScanBarcodeProofing").FirstOrDefault();
                OpcGroupBarcodeScanning = MachineOpcuaSession.CreateGroup(BarcodeCodeScanning);
                OpcGroupBarcodeScanning.AsyncWriteComplete += OpcGroupBarcodeScanning_AsyncWriteComplete;

                // Both timers start disabled, and only the countdown methods start them. The
                // bucket-number countdown lasts 8000 ms and the scan-flag countdown 2000 ms.
                BucketNOTimer = new Timer();
                BucketNOTimer.Enabled = false;
                BucketNOTimer.Interval = 8000;
                BucketNOTimer.Elapsed += BucketNOTimer_Elapsed;

                ScanBarcodeOKTimer = new Timer();
                ScanBarcodeOKTimer.Enabled = false;
                ScanBarcodeOKTimer.Interval = 2000;
                ScanBarcodeOKTimer.Elapsed += ScanBarcodeOKTimer_Elapsed;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 扫描旗标倒计时
        /// </summary>
        private void ScanBarcodeOKCountdown()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("扫描旗标倒计时开始 Scan");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);


                // Arms the 2000 ms scan-flag countdown, after which ScanBarcodeOKTimer_Elapsed
                // writes the reset. Any exception from these timer calls is logged by the catch
                // below.
                ScanBarcodeOKTimer.Close();
                ScanBarcodeOKTimer.Stop();
                ScanBarcodeOKTimer.Start();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// No SynchronizingObject is set, so Elapsed runs on a thread-pool thread rather than the
        /// caller's thread.
        /// </summary>
        private void ScanBarcodeOKTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {

                // The timer is stopped on its first Elapsed, so each countdown ends in one reset
                // write instead of repeating.
                ScanBarcodeOKTimer.Close();
                ScanBarcodeOKTimer.Stop();

                arrLog = new ArrayList();
                arrLog.Add("扫描旗标倒计时结束 Scan 复位==================================");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);

                Dictionary<string, int> dicValue = new Dictionary<string, int>();
                // BarcodeScanningOK written as 0 is a single-key write, so
                // BarcodeCodeScanningWrite sends it with handle 2 and log type "Scan".
                dicValue.Add("BarcodeScanningOK", 0);
                BarcodeCodeScanningWrite(dicValue);

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 扫描桶号倒计时
        /// </summary>
        private void BucketNOTimerCountdown()
        {
            try
            {
                arrLog = new ArrayList();
                arrLog.Add("扫描桶号倒计时开始 Bucket");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);

                // Arms the 8000 ms bucket-number countdown. When it runs out,
                // BucketNOTimer_Elapsed clears the bucket number.
                BucketNOTimer.Close();
                BucketNOTimer.Stop();
                BucketNOTimer.Start();

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        private void BucketNOTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stops the timer on its first Elapsed, as the scan-flag handler does, so the
                // bucket reset is written once.
                BucketNOTimer.Close();
                BucketNOTimer.Stop();

                arrLog = new ArrayList();
                arrLog.Add("扫描桶号倒计时结束 Bucket 复位==================================");
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);

                Dictionary<string, int> dicValue = new Dictionary<string, int>();
                // When the countdown ends, writing 0 clears the bucket number. This goes through
                // the single-key bucket-0 path, handle 1.
                dicValue.Add("BucketNo", 0);
                BarcodeCodeScanningWrite(dicValue);

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        /// <summary>
        /// 发送扫码枪结果信号
        /// </summary>
        /// <param name="dicValue"></param>
        private void BarcodeCodeScanningWrite(Dictionary<string, int> dicValue)
        {
            try
            {
                // The write runs in a Task on the thread pool, so this method returns before the
                // items are built or sent. Errors inside the task are caught and logged there.
                Task task = new Task(() =>
                {
                    try
                    {
                        // items has one slot per key. A key that matches no item name in
                        // OpcGroupBarcodeScanning leaves its slot null.
                        Item[] items = new Item[dicValue.Count];
                        for (int i = 0; i < dicValue.Keys.Count; i++)
                        {
                            //找到对应的节点并赋值
                            foreach (var item in OpcGroupBarcodeScanning.Items)
                            {
                                // Key i and value i are taken by position. A Dictionary enumerates
                                // Keys and Values in the same order, so each value stays with its
                                // own key.
                                if (dicValue.Keys.ElementAt(i) == item.Name.ToString())
                                {
                                    items[i] = new Item();
                                    items[i].ClientHandle = item.ClientHandle;
                                    items[i].Value = dicValue.Values.ElementAt(i);
                                    break;
                                }
                            }
                        }




                        string type = "";
                        int writeHandle = 1;

                        // With several keys the log type is "Scan Bucket". With one key the handle
                        // tells a nonzero bucket (3), a bucket reset to 0 (1) and a scan-flag write
                        // (2) apart, as the write-complete handler decodes them. Any other single
                        // key keeps handle 1.
                        if (dicValue.Count > 1)
                        {
                            type = "Scan Bucket";
                            if (dicValue.ContainsKey("BucketNo"))
                            {
                                // A write carrying more than one key gets the handle BucketNo +
                                // 10, so bucket 5 gives 15 and bucket 0 gives 10. Single-key
                                // writes use handles 1 to 3, which keeps the two kinds apart in
                                // the write-complete handler.
                                writeHandle = dicValue["BucketNo"] + 10;
                            }
                            else
                            {
                                writeHandle = 1;
                            }
                        }
                        else
                        {
                            if (dicValue.ContainsKey("BucketNo"))
                            {
                                if (dicValue["BucketNo"] > 0)
                                {
                                    type = "Bucket：" + dicValue["BucketNo"];
                                    writeHandle = 3;
                                }
                                else
                                {
                                    type = "Bucket 0";
                                    writeHandle = 1;
                                }
                            }
                            else if (dicValue.ContainsKey("BarcodeScanningOK"))
                            {
                                type = "Scan";
                                writeHandle = 2;
                            }
                        }


                        arrLog = new ArrayList();
                        arrLog.Add($"开始写入扫描旗标{type}");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);

                        // isBarcodeCodeScanning is cleared just before the write is sent. It is
                        // set back to true if building or sending the write throws.
                        isBarcodeCodeScanning = false;
                        OpcGroupBarcodeScanning.AsyncWrite(items, writeHandle);

                        arrLog = new ArrayList();
                        arrLog.Add($"写入扫描旗标{type}结束");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Process, bsLogName);
                    }
                    catch (Exception ex)
                    {
                        isBarcodeCodeScanning = true;
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
                    }
                });
                task.Start();
            }
            catch (Exception ex)
            {
                isBarcodeCodeScanning = true;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error);
            }
        }

        #endregion
    }
}
