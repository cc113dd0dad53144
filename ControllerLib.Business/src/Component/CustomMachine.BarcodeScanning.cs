/*
 * Handles the barcode-scan side of the machine. A background worker builds the BarcodeScanning
 * component and subscribes to its two events. A finished scan becomes a dictionary of PLC point
 * names and values, which is passed to BarcodeCodeScanningWrite. The write-complete callback reads
 * its numeric request handle to decide what the write was: 1, 2 and 3 stand for the two resets and
 * the bucket-number write, and any other value is treated as a combined flag-and-bucket write. On
 * success it logs and starts the countdown timers; on failure it writes again. MachineAttribute
 * holds static settings shared across the whole process, with defaults that stay in force until
 * something assigns a new value.
 */
using ControllerLib.Business.ScanBarcodeProofing;
using ControllerModel;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ControllerLib.Business.Model;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 设备自已的方法
    /// </summary>
    public partial class CustomMachine
    {
       
        #region 条码扫描

        /// <summary>
        /// 条码点位写入完成回调
        /// </summary>
        /// <param name="ItemValues"></param>
        /// <param name="requestHandle"></param>
        private void OpcGroupBarcodeScanning_AsyncWriteComplete(Item[] ItemValues, object requestHandle)
        {
            try
            {
                // The flag is set to true before anything else and again in the catch, so it ends
                // true on every path through this callback, whatever the write result.
                isBarcodeCodeScanning = true;
                // A handle that does not parse leaves writeHandle at 0. That falls into the final else
                // branches, so a failed write is retried with bucket number -10.
                int.TryParse(requestHandle.ToString(), out int writeHandle);
                // A write counts as successful only when the array is non-null and no item has
                // ResultID false; an empty array therefore counts as success, while null goes to
                // the failure branch.
                if (ItemValues != null && ItemValues.Where(v => !v.ResultID).Count() == 0)
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入扫描旗标成功");
                    // Every successful write is logged first with this generic message, and a
                    // handle-specific message follows.
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);
                    if (writeHandle == 1)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("桶号复位成功  Bucket");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);
                    }
                    else if (writeHandle == 2)
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("扫描完成旗标复位成功 Scan");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);
                    }
                    else if (writeHandle == 3)//3.写入桶号 
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("桶号写入成功");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);
                        // Only the bucket timer starts here; the scan-OK countdown starts only in
                        // the branch below, where the flag and bucket number were written
                        // together.
                        BucketNOTimerCountdown();
                    }
                    else
                    {
                        arrLog = new ArrayList();
                        arrLog.Add("扫描成功，写入桶号和扫描完成旗标成功 Scan Bucket");
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);

                        // Any handle other than 1, 2 or 3 lands here, including 0 from an unparsed
                        // handle, and both countdowns start.
                        ScanBarcodeOKCountdown();
                        BucketNOTimerCountdown();
                    }

                }
                else
                {
                    arrLog = new ArrayList();
                    arrLog.Add("写入扫描旗标失败");
                    Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);
                    if (writeHandle == 1)
                    {
                        // Writes BucketNo 0 again so the failed bucket reset is repeated.
                        Dictionary<string, int> bucketReset = new Dictionary<string, int>();
                        bucketReset.Add("BucketNo", 0);
                        BarcodeCodeScanningWrite(bucketReset);

                    }
                    else if (writeHandle == 2)
                    {
                        // Writes BarcodeScanningOK 0 again so the failed scan-complete reset is
                        // repeated.
                        Dictionary<string, int> scanFlagReset = new Dictionary<string, int>();
                        scanFlagReset.Add("BarcodeScanningOK", 0);
                        BarcodeCodeScanningWrite(scanFlagReset);
                    }
                    else if (writeHandle != 3)
                    {
                        // The repeated write always sets BarcodeScanningOK to 1, whatever flag
                        // value the failed write carried.
                        Dictionary<string, int> scanAndBucket = new Dictionary<string, int>();
                        scanAndBucket.Add("BarcodeScanningOK", 1);
                        // Recovers the bucket number from the handle, for example handle 15 gives
                        // bucket 5. A failed bucket-number write (handle 3) carries no bucket
                        // number and is not retried.
                        scanAndBucket.Add("BucketNo", writeHandle - 10);
                        BarcodeCodeScanningWrite(scanAndBucket);
                    }
                }
            }
            catch (Exception ex)
            {
                isBarcodeCodeScanning = true;
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 初始化条码扫描
        /// 
        /// </summary>
        private void InitBarcodeScans()
        {
            try
            {
                //执行打胶配置
                using (BackgroundWorker barcodeWorker = new BackgroundWorker())
                {
                    // Construction runs on a thread-pool thread, so InitBarcodeScans returns at
                    // once and the BarcodeScanning field stays unassigned until DoWork finishes;
                    // exceptions from the constructor or the event subscriptions are logged here
                    // and never reach RunWorkerCompleted.
                    barcodeWorker.DoWork += (send, args) =>
                    {
                        try
                        {
                            BarcodeScanning = new ControllerLib.Business.ScanBarcodeProofing.BarcodeScanning(TanksRealTime, systemConfig);
                            BarcodeScanning.ScanBarcodeComplete += BarcodeScanning_ScanBarcodeComplete;
                            BarcodeScanning.AddBarcodeComplete += BarcodeScanning_AddBarcodeComplete;
                        }
                        catch (Exception ex)
                        {
                            Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
                        }
                    };
                    // Dispose is called here after the work finishes, in addition to the using
                    // block's call once RunWorkerAsync returns.
                    barcodeWorker.RunWorkerCompleted += (send, args) =>
                    {
                        barcodeWorker.Dispose();
                    };
                    barcodeWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Only catches failures while setting up or starting the worker; errors inside
                // DoWork are caught by the lambda's own handler.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 物料多桶扫描成功，刷新数据
        /// </summary>
        /// <param name="ChannelType">物料类型编号</param>
        /// <param name="BucketNO">桶号</param>
        private void BarcodeScanning_AddBarcodeComplete(string ChannelType, string BucketNO, object obj)
        {
            try
            {
                // The channel type, bucket number and extra object are ignored; any added barcode
                // triggers a full reload of bucket stock through GetMaterialBucketsStock.
                GetMaterialBucketsStock();
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        /// <summary>
        /// 条码扫描
        /// </summary>
        /// <param name="BucketNO">桶号</param>
        /// <param name="obj">扫描状态</param>
        private void BarcodeScanning_ScanBarcodeComplete(int BucketNO, object obj)
        {
            try
            {
                // ScanOK starts true, so a null status counts as a good scan. When obj is present,
                // bool.TryParse sets ScanOK to false for any text it cannot parse: True or false
                // parse as expected, but 1 or OK give false.
                bool ScanOK = true;
                if (obj != null)
                {
                    bool.TryParse(obj.ToString(), out ScanOK);
                }

                // The signal is logged before MScanBarcodeComplete runs, so the log entry exists
                // even if building the write fails.
                arrLog = new ArrayList();
                arrLog.Add($"机台1->桶号{BucketNO},扫描完成信号{ScanOK}");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);

                MScanBarcodeComplete(BucketNO, ScanOK);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }


        /// <summary>
        /// 密炼机的自动下料用的
        /// </summary>
        /// <param name="BucketNO"></param>
        /// <param name="ScanOK"></param>
        public void MScanBarcodeComplete(int BucketNO, bool ScanOK)
        {
            try
            {
                Dictionary<string, int> BucketOKFlag = new Dictionary<string, int>();
                // For example, bucket 5 with ScanOK true writes BarcodeScanningOK 1 and BucketNo
                // 5. With ScanOK false the flag key is left out, so only BucketNo 5 is written and
                // this call does not touch the flag.
                if (ScanOK)
                {
                    BucketOKFlag.Add("BarcodeScanningOK", 1);
                }
                // The bucket number is written on both outcomes; only the flag depends on ScanOK.
                BucketOKFlag.Add("BucketNo", BucketNO);
                arrLog = new ArrayList();
                arrLog.Add($" 扫描完成写入旗标和桶号{BucketNO},扫描完成旗标{ScanOK}============================================================");
                Common.Log.GetIns().WriteReadmeLog(arrLog, Common.Log.LogType.FATAL, bsLogName);

                BarcodeCodeScanningWrite(BucketOKFlag);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.ERROR);
            }
        }

        #endregion

        /// <summary>
        /// These delegates are nested in CustomMachine, so outside code names them
        /// CustomMachine.ManualWinEventArgs and CustomMachine.WorkOrderBatchEventArgs. The first
        /// takes an IOpcuaConfig, the second a work order number and a batch.
        /// </summary>
        public delegate void ManualWinEventArgs(IOpcuaConfig OpcuaConfig);

        public delegate void WorkOrderBatchEventArgs(string WorkOrderNo, int Batch);
    }

    /// <summary>
    /// Every member is static, so one set of values is shared across the process. The initializers
    /// are only defaults and stay in force until something assigns a new value.
    /// </summary>
    public class MachineAttribute
    {
        public static string UserName
        {
            get;
            set;
        } = null;

        /// <summary>
        /// 允许连续搅拌
        /// </summary>      
        public static bool IsContinuousBatch { get; set; } = false;

        /// <summary>
        /// A static object for use with lock; this class never locks on it itself, so what it
        /// guards is set by the code that uses it.
        /// </summary>
        public static object ListLock = new object();

        public static CommonControl.SRunEnum SystemButtonRun = CommonControl.SRunEnum.Auto;
        /// <summary>
        /// 磅秤类型
        /// </summary>
        public static string[] Lines { get; set; } = { "A" };

        /// <summary>
        /// 磅秤设置设置
        /// </summary>
        public static List<AttributeNotify.ScaleSettingType> HostScaleType { get; set; }


        /// <summary>
        /// ProcessMachine writes this value into each alarm record it creates.
        /// </summary>
        public static int MachineID { get; set; } = 1;

        /// <summary>
        /// 混炼机
        /// </summary>
        public static int MachineType { get; set; } = 2;

        /// <summary>
        /// 0:运控
        /// </summary>
        public static int CommType { get; set; } = 0;

        /// <summary>
        /// 小料类型
        /// </summary>
        public static string SmallType { get; set; } = "14";

        /// <summary>
        /// 切胶机用的小料
        /// </summary>
        public static string CutterRubberType { get; set; } = "15";

        public static bool liquidMSection { get; set; } = false;


        /// <summary>
        /// 有无切胶机的胶秤
        /// </summary>
        public static bool ExistRubberScale { get; set; } = false;

        /// <summary>
        /// 是否有胶料输送
        /// </summary>
        public static bool ExistRubberConveyor { get; set; } = true;

        /// <summary>
        /// 是否使用自动称量
        /// </summary>
        public static bool UseAutomaticControl { get; set; } = false;

        /// <summary>
        /// 是否使用手动扫码功能
        /// </summary>
        public static bool FoolProofing { get; set; } = false;

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        public static string BarcodeCheckingType { get; set; }

        /// <summary>
        /// 是否填写Exp日期
        /// </summary>
        public static bool MaterialNeedExpDate { get; set; } = false;

        /// <summary>
        /// 桶底称量值
        /// </summary>
        public static int BucketLowGaugeValue { get; set; } = 50;

        /// <summary>
        ///  是否打开桶锁
        /// </summary>
        public static bool BucketLock { get; set; } = false;
        /// <summary>
        /// 远程IP
        /// </summary>
        public static string RemoteIP { get; set; }

        /// <summary>
        /// 远程端口
        /// </summary>
        public static int RemotePort { get; set; } = 9000;

        /// <summary>
        /// 主称类型
        /// </summary>
        public static string ScaleType { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until assigned and readers must allow for a missing
        /// list.
        /// </summary>
        public static List<AppConfigModel> AppConfigList { get; set; }

        /// <summary>
        /// X轴排料量比例参数(%)
        /// </summary>
        public static int XLength { get; set; } = 480;

        /// <summary>
        /// Y轴排料量比例最高阈值(%)
        /// </summary>
        public static int YMax1 { get; set; } = 110;

        /// <summary>
        /// Y轴排料量比例上限阈值(%)
        /// </summary>
        public static int YMax2 { get; set; } = 150;

        /// <summary>
        /// X轴分度线间隔
        /// </summary>
        public static int XInterval { get; set; } = 1;

        /// <summary>
        /// SectionNumber≤5时,Y轴分度间隔
        /// </summary>
        public static int YInterval1 { get; set; } = 5;

        /// <summary>
        /// SectionNumber≥5时,Y轴分度间隔
        /// </summary>
        public static int YInterval2 { get; set; } = 5;

        /// <summary>
        /// 曲线保存间隔
        /// </summary>
        public static int SaveCurveInterval { get; set; } = 10;
    }
}
