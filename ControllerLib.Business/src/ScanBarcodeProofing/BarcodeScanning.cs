/*
 * Receives barcode scans from a network module over TCP and checks each code against the database
 * and against which bucket lid is open, then reports the result. The constructor builds the data
 * access object from the system config and creates the TCP client from the static MachineAttribute
 * settings. When the connection reports true, a task starts reading, and each received frame is
 * converted to text and passed to netBarcode_DataReceived. That method works out one number per
 * scan: 90 or more means rejection, and 100 plus a bucket means a match. It may show an alarm,
 * raises ScanBarcodeComplete, and on a match writes the barcode to the bucket on a background
 * worker that then raises AddBarcodeComplete.
 */
using System.Collections;
using ControllerLib.Business.Component;
using Common;
using NetModule.Operation;
using ControllerDAL;
using System.ComponentModel;
using ControllerModel;
using NetModule.Operation.Common;
using ControllerLib.MsgBox;
using System;
using System.Linq;


namespace ControllerLib.Business.ScanBarcodeProofing
{
    public class BarcodeScanning
    {
        /// <summary>
        /// When AddBarcodeComplete is raised, the channel type is always an empty string and the
        /// object is null; only the bucket number carries data.
        /// </summary>
        public delegate void ScanBarcodeCompleteOKEventArgs(string ChannelType, string BucketNO,object obj);
        public event ScanBarcodeCompleteOKEventArgs AddBarcodeComplete;
        /// <summary>
        /// ScanBarcodeComplete receives the final number (a rejection code, or the bucket with the
        /// 100 offset removed) and the bBarcodeValid flag boxed as object.
        /// </summary>
        public delegate void ScanBarcodeCompleteEventArgs(int BucketNO, object obj);
        public event ScanBarcodeCompleteEventArgs ScanBarcodeComplete;

        private string LogName = "BarcodeScanning";

        /// <summary>
        /// A fresh ArrayList is assigned before each log write, and the log call receives that
        /// list.
        /// </summary>
        private ArrayList arrLog = null;
        /// <summary>
        /// Its FoolProofingOpen flag decides whether alarms are shown. Its TankNotify-typed
        /// properties are read by reflection in OpenBucketJudge.
        /// </summary>
        private ControllerLib.Business.Component.TanksNotify TanksRealTime = null;

        //System系统参数
        private System.Collections.Generic.Dictionary<string, string> systemConfig;



        /// <summary>
        /// Database access used for barcode validation, alarm logging and writing barcodes to
        /// buckets.
        /// </summary>
        private ControllerDAL.D_BarcodeScanning bm;

        NetModule.Operation.NetServer netServer;
        NetModule.Operation.NetCallback netCallback;
        NetModule.Operation.NetTCPClient netTCPClient;

        /// <summary>
        /// The finally block in netBarcode_DataReceived sets this back to true, so an exception
        /// cannot leave scanning blocked.
        /// </summary>
        bool isScanComplete = true;//表示扫描已完成，若未完成，则不处理其它码

        /// <summary>
        /// Replaced on every scan; holds the candidate rows returned by the database check for the
        /// current barcode.
        /// </summary>
        private System.Collections.Generic.List<ControllerModel.BarcodeScanningModel> BarcodeScanningModelList;

        public BarcodeScanning(TanksNotify TanksRealTime, System.Collections.Generic.Dictionary<string, string> systemConfig)
        {
            try
            {
                this.TanksRealTime = TanksRealTime;
                this.systemConfig = systemConfig;
 
                // With both keys present, the connection string is formatted with the DB IP as
                // placeholder {0} and 15 as placeholder {1}. Otherwise the parameterless
                // constructor is used.
                if( systemConfig.ContainsKey("connstring") && systemConfig.ContainsKey("DBIP") )
                {
                   bm = new ControllerDAL.D_BarcodeScanning( string.Format( systemConfig["connstring"], systemConfig["DBIP"], 15 ) );
                }
                else
                {
                    bm = new ControllerDAL.D_BarcodeScanning();

                }

                arrLog = new ArrayList();

                // Network setup has its own try, so a connection failure is logged while the data
                // access object already created is kept.
                try
                {
                    netServer = new NetModule.Operation.NetServer();
                    netServer.RemoteIP = ControllerLib.Business.Component.MachineAttribute.RemoteIP;
                    netServer.RemotePort = ControllerLib.Business.Component.MachineAttribute.RemotePort;

                    netCallback = new NetModule.Operation.NetCallback();
                    netTCPClient = new NetModule.Operation.NetTCPClient(netServer);
                    // Both handlers are attached before GetRealTimeSignal is called, so no connect
                    // or data notification it raises is missed.
                    netTCPClient.NetConnect += new NetModule.Operation.NetTCPClient.NetConnectHandler(NetTCPClient_NetConnect);
                    netTCPClient.NetComplete += new NetModule.Operation.NetTCPClient.NetRespondHandler(NetTCPClient_NetComplete);
                    netTCPClient.GetRealTimeSignal();


                }
                catch (System.Exception ex)
                {
                    Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// obj carries the connection state as a boxed bool; anything else makes the cast throw. A
        /// false state is only logged and starts nothing.
        /// </summary>
        private void NetTCPClient_NetConnect(object obj)
        {
            arrLog = new ArrayList();
            arrLog.Add(string.Format("RS232toNet模块连接状态：{0}", (bool)obj));
            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

            if ((bool)obj)
            {
                // TcpRead runs on its own task, so this handler returns straight away instead of
                // waiting for the read.
                System.Threading.Tasks.Task DealReciveDataTask = new System.Threading.Tasks.Task(() =>
                {
                    try
                    {

                        arrLog = new ArrayList();
                        arrLog.Add("TcpRead Start");
                        Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);


                        netTCPClient.TcpRead(netCallback);
                    }
                    catch (System.Exception ex)
                    {
                        Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
                    }
                });
                DealReciveDataTask.Start();

            }
        }

        /// <summary>
        /// The raw bytes go through FunctionHelper's hex conversion and then its ASCII conversion.
        /// Every carriage return is then removed, and the result is handled as one scan. A null
        /// data array throws here and is logged by the catch.
        /// </summary>
        private void NetTCPClient_NetComplete(object sender, NetCallback netCallback, byte[] data)
        {
            try
            {
                string ReciveData = NetModule.Operation.Common.FunctionHelper.GetIns().byteToHexString(data, data.Length);

                ReciveData = NetModule.Operation.Common.FunctionHelper.GetIns().ConvertASCIIToString(ReciveData);
                ReciveData = ReciveData.Replace("\r", "");

                netBarcode_DataReceived(null, ReciveData);
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// Public, so text from another source can be passed in directly; sender is not used. Runs
        /// synchronously on the calling thread, which for network frames is the read task's thread.
        /// </summary>
        public void netBarcode_DataReceived(object sender, string data)
        {
            try
            {
                BarcodeScanningModelList = new System.Collections.Generic.List<BarcodeScanningModel>();

                arrLog = new ArrayList();
                arrLog.Add(string.Format("扫描条码：{0}", data));
                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);


                // A scan that arrives while another is still being checked is logged and dropped,
                // not queued.
                if (!isScanComplete)
                {
                    arrLog = new ArrayList();
                    arrLog.Add(string.Format("正在扫描验证中...{0}", data));
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

                    return;
                }
                // Marks the scanner busy before any database or reflection work starts.
                isScanComplete = false;


                //判断当前是否允许入料
                int ChannelType = 0;
                int BucketNo = 0;

                // The open lid is checked only when bucket locking is on. Otherwise BucketNo stays
                // 0 and only the barcode itself is judged.
                if (ControllerLib.Business.Component.MachineAttribute.BucketLock)
                    OpenBucketJudge(ref ChannelType, ref BucketNo);

                int ErrorNo = 0;

                // The database check may set ErrorNo and returns candidate rows giving each
                // channel type and bucket number the barcode may go to.
                BarcodeScanningModelList = IsValidBarcode(data, ref ErrorNo);//进行基本的条码判断，数据

                bool bBarcodeValid = false;
                // A BucketNo of 0 means no lid is open or locking is off. The first row's BucketNo
                // then overwrites ErrorNo: a row for bucket 5 gives ErrorNo 5, which is below 90
                // and counts as valid. With no rows, the database's ErrorNo stands.
                if (BucketNo == 0)
                {
                    if (BarcodeScanningModelList.Count > 0)
                    {
                        ErrorNo = BarcodeScanningModelList.FirstOrDefault().BucketNo;
                        ChannelType = BarcodeScanningModelList.FirstOrDefault().ChannelType;
                    }

                    bBarcodeValid = ErrorNo < 90; //判断条码的有效性，<90为有效，否则错误
                    // Only 91 to 94 get a log line in the switch below. Any other value of 90 or
                    // more is not logged here but still reaches ShowALARM.
                    if (!bBarcodeValid)
                    {
                        //报警
                        switch (ErrorNo)
                        {
                            case 91:
                                arrLog = new ArrayList();
                                arrLog.Add("91-无效条码");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);


                                break;
                            case 92:

                                arrLog = new ArrayList();
                                arrLog.Add("92-无对应桶号或无对应管道号");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

                                break;
                            case 93:

                                arrLog = new ArrayList();
                                arrLog.Add("93-条码重复");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

                                break;
                            case 94:

                                arrLog = new ArrayList();
                                arrLog.Add("94-条码过期");
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);
                                break;
                        }



                    }
                }
                else if (BucketNo == 100)
                {
                    // OpenBucketJudge returns 100 when more than one lid is open, so the scan is
                    // rejected with 96 without looking at the rows.
                    ErrorNo = 96;

                    arrLog = new ArrayList();
                    arrLog.Add("96-多个桶盖被打开");
                    Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);


                }
                else
                {
                    // Exactly one lid is open, so the barcode must have a row for that same
                    // channel type and bucket number.
                    var m = BarcodeScanningModelList.Where(w => w.ChannelType == ChannelType && w.BucketNo == BucketNo).FirstOrDefault();

                    if (m != null)
                    {
                        // A match is encoded as 100 plus the bucket. For example, bucket 3 gives
                        // 103: ShowALARM is passed 100, and subscribers get 3.
                        ErrorNo = 100 + BucketNo;
                        // bBarcodeValid stays false on this success path too, so event subscribers
                        // must use the number rather than this flag to tell success.
                        bBarcodeValid = false;
                        // The bucket written to the database is the matched row's BucketNo2
                        // string, not the open lid's integer number.
                        AddBarcodeToBucket(data, m.BucketNo2);
                    }
                    else
                    {
                        // A database rejection from 91 to 94 keeps its own number. Anything else
                        // becomes 95, including a barcode that is valid but meant for another
                        // bucket.
                        if (!(ErrorNo > 90 && ErrorNo < 95))
                        {
                            ErrorNo = 95;
                            arrLog = new ArrayList();
                            arrLog.Add("95-原料与打开的桶号不匹配");
                            Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

                        }
                    }
                }
                // Alarms are shown only while fool-proofing is on. Every match is passed as 100,
                // so ShowALARM shows the match message. Codes below 90 show nothing.
                if( TanksRealTime.FoolProofingOpen)
                   ShowALARM(ErrorNo > 100 ? 100 : ErrorNo, data);

                if (ScanBarcodeComplete != null)
                {
                    // Numbers below 100 pass unchanged; matches lose the 100 offset. For example,
                    // 103 is reported as 3, and a rejection of 95 stays 95.
                    ErrorNo = ErrorNo < 100 ? ErrorNo : ErrorNo - 100;
                    ScanBarcodeComplete(ErrorNo, bBarcodeValid);
                }
                isScanComplete = true;
            }
            catch (System.Exception ex)
            {
                isScanComplete = true;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
            finally
            {
                // Runs on every exit, including the early return for a scan dropped while busy, so
                // the flag is true whenever the method has returned.
                isScanComplete = true;

            }
        }

        /// <summary>
        /// Uses reflection over all public properties of TanksRealTime, takes those whose type is
        /// named TankNotify, and counts the ones with BucketLock set. One hit yields that tank's
        /// channel type and bucket, none yields 0 and 0, and two or more yield 100 and 100. If an
        /// exception occurs, both ref values keep what the caller passed in.
        /// </summary>
        private void OpenBucketJudge(ref int ChannelType, ref int BucketNo)
        {
            try
            {
                int iCount = 0;
                int ISelectedChannelType = 0;
                int ISelectedBucketNo = 0;

                var t = TanksRealTime.GetType();
                var p = t.GetProperties();

                if (p != null && p.Count() > 0)
                {
                    foreach (var info in p)
                    {
                        // Properties are matched by the type's short name, not by a type check;
                        // the cast on the next line must then succeed.
                        if (info.PropertyType.Name == "TankNotify")
                        {
                            var model = (ControllerLib.Business.Component.TankNotify)info.GetValue(TanksRealTime, null);
                            if (model.BucketLock)
                            {
                                iCount++;
                                // A later locked tank overwrites an earlier one. This only matters
                                // when the count ends above one, and then both outputs become 100
                                // anyway.
                                ISelectedChannelType = model.ChannelType;
                                ISelectedBucketNo = model.BucketNo;
                            }
                        }
                    }
                }

                if (iCount == 1)
                {
                    ChannelType = ISelectedChannelType;
                    BucketNo = ISelectedBucketNo;
                }
                else if (iCount == 0)
                {
                    ChannelType = 0;
                    BucketNo = 0;
                }
                else
                {
                    ChannelType = 100;
                    BucketNo = 100;
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
        }


        /// <summary>
        /// Returns at once for codes below 90; the rest run on a BackgroundWorker. Codes 91 to 96
        /// each show a modal WMsgBox with the code and a text from the application resources, and
        /// record an alarm row in group 40 with the barcode as its note. Code 100 shows the A599
        /// message with the barcode text and records nothing. Any other code below 100 shows no box
        /// but is still recorded, without AlarmMsg set.
        /// </summary>
        private void ShowALARM(int AlarmCode, string data)
        {
            try
            {
                if (AlarmCode < 90) return;

                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += new DoWorkEventHandler(
                        (object send, DoWorkEventArgs args) =>
                        {

                            SysAlarmModel alarmModel = new SysAlarmModel();
                            alarmModel.AlarmNote = data;
                            alarmModel.AlarmGroup = "40";
                            alarmModel.AlarmCode = AlarmCode.ToString();

                            switch (AlarmCode)
                            {
                                case 91:
                                    // Dispatcher.Invoke is synchronous, so the worker waits here
                                    // until the operator closes the dialog on the UI thread.
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                        {

                                            WMsgBox wMsgBox = new WMsgBox("ALARM", "91: " + System.Windows.Application.Current.FindResource("A080").ToString(), true);
                                            wMsgBox.ShowDialog();

                                        });
                                    alarmModel.AlarmMsg = "A080";
                                    break;
                                case 92:

                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox("ALARM", "92: " + System.Windows.Application.Current.FindResource("A081").ToString(), true);
                                        wMsgBox.ShowDialog();

                                    });

                                    alarmModel.AlarmMsg = "A081";
                                    break;
                                case 93:

                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox("ALARM", "93: " + System.Windows.Application.Current.FindResource("A082").ToString(), true);
                                        wMsgBox.ShowDialog();

                                    });
                                    alarmModel.AlarmMsg = "A082";
                                    break;
                                case 94:
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox("ALARM", "94: " + System.Windows.Application.Current.FindResource("A083").ToString(), true);
                                        wMsgBox.ShowDialog();

                                    });
                                    alarmModel.AlarmMsg = "A083";
                                    break;
                                case 95:
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox("ALARM", "95: " + System.Windows.Application.Current.FindResource("A084").ToString(), true);
                                        wMsgBox.ShowDialog();

                                    });
                                    alarmModel.AlarmMsg = "A084";
                                    break;
                                case 96:
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox("ALARM", "96: " + System.Windows.Application.Current.FindResource("A605").ToString(), true);
                                        wMsgBox.ShowDialog();

                                    });
                                    alarmModel.AlarmMsg = "A605";
                                    break;
                                case 100:

                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {

                                        WMsgBox wMsgBox = new WMsgBox(System.Windows.Application.Current.FindResource("A599").ToString(), data);
                                        wMsgBox.ShowDialog();

                                    });
                                    break;
                            }

                            // Because each Invoke above waits for ShowDialog to return, the alarm
                            // row is written only after the dialog is dismissed.
                            if (AlarmCode < 100)
                                bm.AddAlarmLog(alarmModel);

                        });
                    // The worker disposes itself once its work has finished.
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        (object send, RunWorkerCompletedEventArgs args) =>
                        {
                            bw.Dispose();
                        });
                    bw.RunWorkerAsync();
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }

        }

        /// <summary>
        /// Any database exception yields an empty list and ErrorNo 91, which the caller then
        /// treats as a rejection.
        /// </summary>
        private System.Collections.Generic.List<BarcodeScanningModel> IsValidBarcode(string data, ref int ErrorNo)
        {
            System.Collections.Generic.List<BarcodeScanningModel> model = new System.Collections.Generic.List<BarcodeScanningModel>();
            try
            {
                // Passes the raw scan text and the machine ID, scale type, checking type and
                // expiry-date setting from MachineAttribute to the database check.
                model = bm.IsValidBarcode(data, ref ErrorNo, ControllerLib.Business.Component.MachineAttribute.MachineID,
                    ControllerLib.Business.Component.MachineAttribute.ScaleType,
                    ControllerLib.Business.Component.MachineAttribute.BarcodeCheckingType,
                    ControllerLib.Business.Component.MachineAttribute.MaterialNeedExpDate);
            }
            catch (System.Exception ex)
            {
                model = new System.Collections.Generic.List<BarcodeScanningModel>();
                ErrorNo = 91;
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ERROR);
            }
            return model;
        }

        /// <summary>
        /// Writes the barcode, the operator name (an empty string when UserName is null) and the
        /// target bucket on a BackgroundWorker. The scan handler therefore returns without waiting
        /// for the database.
        /// </summary>
        private void AddBarcodeToBucket(string data, string BucketNo)
        {
            try
            {
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += new DoWorkEventHandler(
                        (object send, DoWorkEventArgs args) =>
                        {
                            try
                            {
                                MaterialBarcodeModel model = new MaterialBarcodeModel();
                                model.Barcode = data;
                                model.op1 = ControllerLib.Business.Component.MachineAttribute.UserName != null ? ControllerLib.Business.Component.MachineAttribute.UserName : "";
                                model.BucketNo = BucketNo;
                                bm.AddBarcodeToBucket(model, ControllerLib.Business.Component.MachineAttribute.MachineID);

                                arrLog = new ArrayList();
                                arrLog.Add(string.Format("条码{0} 入桶", data));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);

                            }
                            catch (System.Exception ex)
                            {


                                Log.GetIns().WriteErrorLog(ex, Log.LogType.TRACE);
                                // Rethrowing lets RunWorkerCompleted see the exception in
                                // args.Error rather than treating the write as done.
                                throw;
                            }
                        });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        (object send, RunWorkerCompletedEventArgs args) =>
                        {
                            // The completion is reported only when the database write succeeded.
                            if (AddBarcodeComplete != null && args.Error == null)
                            {
                                AddBarcodeComplete("", BucketNo, null);
                                arrLog = new ArrayList();
                                arrLog.Add(string.Format(" 料桶{0}入料成功", BucketNo));
                                Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.DEBUG, LogName);
                            }


                            // The worker is disposed whether the write succeeded or failed.
                            bw.Dispose();
                        });
                    bw.RunWorkerAsync();
                }
            }
            catch (System.Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.TRACE);
            }
        }
    }
}
